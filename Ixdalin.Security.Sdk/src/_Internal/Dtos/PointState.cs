/*
 * Keeps a point's status and fault state consistent. Setting the status recomputes the fault state
 * unless the point is bypassed, in which case the bypassed state is kept.
 */
using Ixdalin.Security.Sdk.Enumerations;

namespace Ixdalin.Security.Sdk._Internal.Dtos
{
    internal class PointState
    {
        private PointStatuses _pointStatus;
        public int Number { get; set; }

        public PointFaultStates PointFaultState { get; set; }

        public PointStatuses PointStatus
        {
            get { return _pointStatus; }
            // Normal maps to PointFaultStates.Normal and any other status maps to Faulted. When
            // the current fault state is Bypassed, the recomputation is skipped entirely.
            set
            {
                _pointStatus = value;

                // we don't update the PointState to normal/open when we're currently bypassed
                if (PointFaultState != PointFaultStates.Bypassed)
                {
                    PointFaultState = _pointStatus == PointStatuses.Normal ? PointFaultStates.Normal : PointFaultStates.Faulted;
                }
            }
        }


        /// <summary>
        /// The fault state is assigned before the status. A Bypassed argument therefore survives,
        /// but any other one is overwritten: new PointState(5, Faulted, Normal) ends with
        /// PointFaultState Normal.
        /// </summary>
        public PointState(int number, PointFaultStates pointFaultState, PointStatuses pointStatus)
        {
            Number = number;
            PointFaultState = pointFaultState;
            PointStatus = pointStatus;
        }

        public override string ToString()
        {
            return $"Number: {Number}, PointFaultState: {PointFaultState}, PointStatus: {PointStatus}";
        }

    }
}
