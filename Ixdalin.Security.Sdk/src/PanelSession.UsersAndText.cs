/*
 * Carries out the panel-user, entity-text and subscription requests of a panel session. Most
 * members build an operation or function object from the caller's input, get a fresh handler from
 * a factory and await it. They report the outcome by publishing events on the message bus instead
 * of returning a status. Adding and updating a user first check the area authority levels, and a
 * failed check is published before any handler is created. Updating entity text asks which
 * entities need text and fetches each entity's text in turn. It compares that text with a
 * caller-supplied cache, publishes a change event when they differ and updates the cache under a
 * shared lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.Security.Sdk.Dtos;
using Ixdalin.Security.Sdk.Exceptions;
using Ixdalin.Security.Sdk.Interfaces;
using Ixdalin.Security.Sdk.Messages;

using Ixdalin.Security.Sdk._Internal.Commands;
using Ixdalin.Security.Sdk._Internal.Commands.Replies;
using Ixdalin.Security.Sdk._Internal.Dtos;
using Ixdalin.Security.Sdk._Internal.Functions;
using Ixdalin.Security.Sdk._Internal.Interfaces;
using Ixdalin.Security.Sdk._Internal.Operations;

using ActionResults = Ixdalin.Security.Sdk.Interfaces.ActionResults;
// ReSharper disable MethodSupportsCancellation

namespace Ixdalin.Security.Sdk
{
    internal partial class PanelSession : IPanelSession
    {
        /// <summary>
        /// Copies every field of the command unchanged into the operation, so the handler sees
        /// exactly what the caller sent. When validation fails, the failure event carries empty
        /// detail and message strings, because no operation exists yet to describe.
        /// </summary>
        public async Task AddPanelUserAsync(AddPanelUserCommand addPanelUserCommand)
        {
            const string messageTypeName = "AddPanelUser";

            // Only the user number is logged, so the name, PIN and card data stay out of the log.
            Log.Info($"<{_sessionId}> - {messageTypeName}; Number = {addPanelUserCommand.UserNumber}");
        
            var validationResult = ValidateAreaAuthorities(addPanelUserCommand.AreaAuthorityLevels);

            // Any result other than Success ends the request here, and no handler is created.
            if (validationResult.ActionResult != ActionResults.Success)
            {
                _messageBus.Publish(new OperationFailedEvent(messageTypeName, _sessionId, validationResult.ActionResult, "", ""));
                return;
            }

            var addUserOperation = new AddPanelUserOperation
            {
                AreaAuthorityLevels = addPanelUserCommand.AreaAuthorityLevels,
                UserNumber = addPanelUserCommand.UserNumber,
                Name = addPanelUserCommand.Name,
                UserGroup= addPanelUserCommand.UserGroup,
                IdCardType = addPanelUserCommand.IdCardType,
                SiteCode = addPanelUserCommand.SiteCode,
                CardData = addPanelUserCommand.CardData,
                Languages = addPanelUserCommand.Languages,
                PinCode = addPanelUserCommand.PinCode,
                Rfid = addPanelUserCommand.Rfid,
                RfidSupervised = addPanelUserCommand.RfidSupervised,
                UserBasedRemoteAccess = addPanelUserCommand.UserBasedRemoteAccess
            };

            // An OperationFailedException becomes an OperationFailedEvent carrying its action
            // result and message. Any other exception becomes an SdkErrorEvent. Either way the
            // task completes normally, so callers learn of failures only from the bus. The
            // specific catch must come before the general one, which the compiler requires.
            try
            {
                var addPanelUserOperationHandler = _operationHandlerFactory.CreateNewAddPanelUserOperationHandler();
                await addPanelUserOperationHandler.HandleAsync(addUserOperation).ConfigureAwait(false);
            }
            catch (OperationFailedException e)
            {
                _messageBus.Publish(new OperationFailedEvent(messageTypeName, _sessionId, e.ActionResult, addUserOperation.ToString(), e.Message));
            }
            catch (Exception e)
            {
                _messageBus.Publish(new SdkErrorEvent(_sessionId, addUserOperation.ToString(), e));
            }
        }

        /// <summary>
        /// Follows the same steps as AddPanelUserAsync: the same authority check, the same
        /// field-by-field copy and the same error publishing, but with the update handler.
        /// </summary>
        public async Task UpdatePanelUserAsync(UpdatePanelUserCommand updatePanelUserCommand)
        {
            const string messageTypeName = "UpdatePanelUser";

            Log.Info($"<{_sessionId}> - {messageTypeName}; Number = {updatePanelUserCommand.UserNumber}");

            var validationResult = ValidateAreaAuthorities(updatePanelUserCommand.AreaAuthorityLevels);

            if (validationResult.ActionResult != ActionResults.Success)
            {
                _messageBus.Publish(new OperationFailedEvent(messageTypeName, _sessionId, validationResult.ActionResult, "", ""));
                return;
            }
            var updateUserOperation = new UpdatePanelUserOperation
            {
                AreaAuthorityLevels = updatePanelUserCommand.AreaAuthorityLevels,
                UserNumber = updatePanelUserCommand.UserNumber,
                Name = updatePanelUserCommand.Name,
                UserGroup = updatePanelUserCommand.UserGroup,
                IdCardType = updatePanelUserCommand.IdCardType,
                SiteCode = updatePanelUserCommand.SiteCode,
                CardData = updatePanelUserCommand.CardData,
                Languages = updatePanelUserCommand.Languages,
                PinCode = updatePanelUserCommand.PinCode,
                Rfid = updatePanelUserCommand.Rfid,
                RfidSupervised = updatePanelUserCommand.RfidSupervised,
                UserBasedRemoteAccess = updatePanelUserCommand.UserBasedRemoteAccess

            };

            try
            {
                var updatePanelUserOperationHandler = _operationHandlerFactory.CreateNewUpdatePanelUserOperationHandler();
                await updatePanelUserOperationHandler.HandleAsync(updateUserOperation).ConfigureAwait(false);
            }
            catch (OperationFailedException e)
            {
                _messageBus.Publish(new OperationFailedEvent(messageTypeName??"", _sessionId, e.ActionResult, updateUserOperation.ToString(), e.Message));
            }
            catch (Exception e)
            {
                _messageBus.Publish(new SdkErrorEvent(_sessionId, updateUserOperation.ToString(), e));
            }          
        }

        /// <summary>
        /// Needs only the user number, so unlike add and update it does no area authority
        /// validation before calling the handler.
        /// </summary>
        public async Task DeletePanelUserAsync(DeletePanelUserCommand deletePanelUserCommand)
        {
            const string messageTypeName = "DeletePanelUser";
            
            Log.Info($"<{_sessionId}> - {messageTypeName}; Number = {deletePanelUserCommand.UserNumber}");

            var deleteUserOperation = new DeletePanelUserOperation {UserNumber = deletePanelUserCommand.UserNumber};

            try
            {
                var deletePanelUserOperationHandler = _operationHandlerFactory.CreateNewDeletePanelUserOperationHandler();
                await deletePanelUserOperationHandler.HandleAsync(deleteUserOperation).ConfigureAwait(false);
            }
            catch (OperationFailedException e)
            {
                _messageBus.Publish(new OperationFailedEvent(messageTypeName ?? "", _sessionId, e.ActionResult, deleteUserOperation.ToString(), e.Message));
            }
            catch (Exception e)
            {
                _messageBus.Publish(new SdkErrorEvent(_sessionId, deleteUserOperation.ToString(), e));
            }
        }

        public async Task GetPanelUserAsync(GetPanelUserCommand getPanelUserCommand)
        {
            const string messageTypeName = "GetPanelUser";

            Log.Info($"<{_sessionId}> - {messageTypeName}; Number = {getPanelUserCommand.UserNumber}");

            // The transaction id joins "GetUser" with a per-session counter that is read and then
            // incremented, so successive calls send ids such as GetUser5 and then GetUser6.
            var getPanelUserFunction = new GetPanelUserFunction
            {
                UserNumber = getPanelUserCommand.UserNumber,
                TransactionId = $"GetUser{_getPanelUserTransactionId++}"
            };

            // As for the other user members, failures of the handler are published on the bus
            // rather than thrown to the command's handler.
            RequestUserReply result;
            try
            {
                result = await _functionHandlerFactory.CreateNewGetPanelUserFunctionHandler()
                                                      .HandleAsync(getPanelUserFunction)
                                                      .ConfigureAwait(false);
            }
            catch (OperationFailedException e)
            {
                _messageBus.Publish(new OperationFailedEvent(messageTypeName, _sessionId, e.ActionResult, getPanelUserFunction.ToString(), e.Message));
                // Returns after publishing, because without a reply there is nothing to build the
                // user-info event from.
                return;
            }
            catch (Exception e)
            {
                _messageBus.Publish(new SdkErrorEvent(_sessionId, getPanelUserFunction.ToString(), e));
                return;
            }

            // A request the panel refuses, e.g. for a user it doesn't have, is published as failed.
            if (result.Command.ActionResult != ActionResults.Success)
            {
                // ActionResult is nullable here, so a null result also counts as not Success and
                // is published as the enum's default value.
                _messageBus.Publish(new OperationFailedEvent(messageTypeName, _sessionId, result.Command.ActionResult.GetValueOrDefault(), getPanelUserFunction.ToString(), ""));
                return;
            }

            // Only a successful reply reaches this point, and the event copies the reply's user
            // fields one for one.
            var panelUserInfoEvent = new PanelUserInfoEvent(_sessionId)
            {
                UserNumber = result.UserNumber,
                Name = result.Name,
                AreaAuthorityLevels = result.AreaAuthorityLevels,
                RfidSupervised = result.RfidSupervised,
                Rfid = result.Rfid,
                PinCode = result.PinCode,
                Languages = result.Languages,
                IdCardType = result.IdCardType,
                CardData = result.CardData,
                SiteCode = result.SiteCode,
                UserGroup = result.UserGroup,
                UserBasedRemoteAccess = result.UserBasedRemoteAccess
        };

            _messageBus.Publish(panelUserInfoEvent);
        }

        /// <summary>
        /// The outer catch turns any unexpected failure into an SdkErrorEvent, including one from
        /// the lookup of entities needing text. Cancellation only writes a log line and publishes
        /// nothing. Entities are handled one after another, each request awaited before the next
        /// starts.
        /// </summary>
        public async Task UpdateEntityTextAsync(EntitiesNeedingTextUpdateFunction function)
        {
            try
            {
                var entitiesNeedingTextUpdateFunctionHandler = _functionHandlerFactory.CreateNewEntitiesNeedingTextUpdateFunctionHandler();
                var entities = await entitiesNeedingTextUpdateFunctionHandler.HandleAsync(function).ConfigureAwait(false);

                // The entity numbers are joined with commas, so three entities log as, for
                // example, "3,8,12".
                Log.Info($"<{_sessionId}> - Updating language text {function.Language} for {function.EntityTextType} {string.Join(",", entities)}");

                // One text handler is created and reused for every entity in the loop.
                var textHandler = _functionHandlerFactory.CreateNewEntityTextFunctionHandler();

                try
                {
                    foreach (var entityNumber in entities)
                    {
                        var entityTextFunction = new EntityTextFunction(function.EntityTextType)
                        {
                            Language = function.Language,
                            EntityNumber = entityNumber
                        };

                        // The cache is matched on entity number alone and not on language, and the
                        // first match wins if a number appears more than once.
                        var cachedText = function.CachedEntityTextList.FirstOrDefault(i => i.Number == entityNumber);

                        if (cachedText != null)
                        {
                            Log.Info($"<{_sessionId}> - Setting cached text {function.EntityTextType} {entityNumber} to {cachedText.Text}");
                            entityTextFunction.CachedText = cachedText.Text;
                        }
                        else
                        {
                            Log.Info($"<{_sessionId}> - No cached text for {function.EntityTextType} {entityNumber}");
                        }

                        var entityTextReply = new EntityTextReply(new Command("Dummy command", CommandTypes.Event, _sessionId) { ActionResult = ActionResults.Success });

                        try
                        {
                            entityTextReply = await textHandler.HandleAsync(entityTextFunction).ConfigureAwait(false);
                        }
                        catch (OperationCanceledException e)
                        {
                            // Cancelling a single text request ends the whole update. Entities
                            // after this one are not processed, and nothing is published for them.
                            Log.Info($"<{_sessionId}> - Cancel detected in textHandler.HandleAsync({entityTextFunction} {e.Message}");
                            return;
                        }

                        Log.Info($"<{_sessionId}> - Processing text request for {function.EntityTextType} {entityNumber} with cached text = '{entityTextReply.CachedText}'" + $" and panelText = '{entityTextReply.PanelText}'");

                        // Entities the panel reports as not valid are skipped silently, with
                        // neither a change event nor a failure event.
                        if (entityTextReply.Command.ActionResult == ActionResults.EntityNotValid)
                        {
                            continue;
                        }
                        if (entityTextReply.Command.ActionResult == ActionResults.Success)
                        {
                            // A plain string comparison is used, so it is case-sensitive: cached
                            // "Front door" against panel text "Front Door" counts as a change.
                            if (entityTextReply.PanelText != entityTextReply.CachedText)
                            {
                                Log.Info($"<{_sessionId}> - Entity {function.EntityTextType} {entityNumber} text changed");

                                // The event carries the number from the reply, not the loop's
                                // entity number.
                                _messageBus.Publish(new EntityTextChangedEvent(_sessionId, function.EntityTextType, entityTextReply.Number, entityTextReply.PanelText));

                                // A missing cache entry is added with the function's language,
                                // while an existing one has only its text overwritten. Locker is
                                // held just for the change to the shared list or entry.
                                if (cachedText == null)
                                {
                                    lock (Locker)
                                    {
                                        function.CachedEntityTextList.Add(new EntityText
                                        {
                                            Number = entityTextReply.Number,
                                            Language = function.Language,
                                            Text = entityTextReply.PanelText
                                        });
                                    }
                                    Log.Info($"<{_sessionId}> - Added new {function.EntityTextType} {entityNumber} with text '{entityTextReply.PanelText}' to cache");
                                }
                                else
                                {
                                    lock (Locker)
                                    {
                                        cachedText.Text = entityTextReply.PanelText;
                                    }
                                    Log.Info($"<{_sessionId}> - Updated cache for {function.EntityTextType} {entityNumber} to text '{entityTextReply.PanelText}'");
                                }
                            }
                        }
                        else if (entityTextReply.Command.ActionResult != null)
                        {
                            _messageBus.Publish(new OperationFailedEvent("UpdateEntityText", _sessionId, (ActionResults)entityTextReply.Command.ActionResult, entityTextFunction.ToString(), ""));
                        }
                        else
                        {
                            // A reply with no result at all is published as an SDK error, and the
                            // loop then continues.
                            _messageBus.Publish(new SdkErrorEvent(_sessionId, "No ActionResult set", new Exception("ActionResult is null")));
                        }

                    }
                }
                catch (OperationCanceledException e)
                {
                    Log.Info($"<{_sessionId}> - Cancel occurred while during UpdateEntityText: {e.ToString()}");
                }
            }
            catch (Exception e)
            {
                // The function's own text describes the failure, because the exception may come
                // before any single entity is known.
                _messageBus.Publish(new SdkErrorEvent(_sessionId, function.ToString(), e));
            }
        }

        /// <summary>
        /// The handler is created before the try block, so an exception from the factory call
        /// reaches the caller instead of being published. Failures from the handler itself are
        /// published as in the other members.
        /// </summary>
        public async Task SetSubscriptionsAsync(List<RequestedEvent> requestedEvents)
        {
            var setSubscriptionsOperation = new SetSubscriptionsOperation(requestedEvents);
            Log.Info($"Starting SetSubcriptionsOperation: {setSubscriptionsOperation}");
            var setSubscriptionsOperationHandler = _operationHandlerFactory.CreateNewSetSubscriptionsOperationHandler();
            try
            {
                await setSubscriptionsOperationHandler.HandleAsync(setSubscriptionsOperation).ConfigureAwait(false);
            }
            catch (OperationFailedException e)
            {
                _messageBus.Publish(new OperationFailedEvent("SetSubcriptions", _sessionId, e.ActionResult, setSubscriptionsOperation.ToString(), e.Message));
            }
            catch (Exception e)
            {
                _messageBus.Publish(new SdkErrorEvent(_sessionId, setSubscriptionsOperation.ToString(), e));
            }
        }
    }
}
