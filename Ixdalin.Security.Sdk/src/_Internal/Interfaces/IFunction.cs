namespace Ixdalin.Security.Sdk._Internal.Interfaces {
    /// <summary>
    /// Marks a query whose handler yields a TResult.
    /// </summary>
    public interface IFunction<TResult> {
    }
}
