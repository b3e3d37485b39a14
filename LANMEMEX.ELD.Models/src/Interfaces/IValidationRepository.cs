/*
 * Looks up validation reference data and builds ValidationError objects, with a refresh pair. The
 * reference data covers lookup values keyed by LookupSet, states, event codes and line layouts.
 */
using LANMEMEX.ELD.Models.CSV;
using LANMEMEX.ELD.Models.Lookups;
using System.Collections.Generic;

namespace LANMEMEX.ELD.Models.Interfaces {
    public interface IValidationRepository {
        void UpdateRepository();

        bool UpdateRequired();

        GenericLookupValue GetGenericLookupValue(LookupSet lookup, string key);

        IEnumerable<GenericLookupValue> GetGenericLookupValues(LookupSet lookup);

        State GetState(string stateCode);

        IEnumerable<State> GetStates();

        EventCode GetEventCode(int eventTypeId, string eventCode);

        IEnumerable<EventCode> GetEventCodes();

        LineDefinition GetLineDefinition(LineType lineType);

        /// <summary>
        /// Line, start and end default to 0. If every extra argument is a string, the call binds to
        /// a string[] overload, and any other argument type selects the object[] overload with the
        /// same first parameter.
        /// </summary>
        ValidationError GetError(int errorMessageId, int line = 0, int start = 0, int end = 0, params string[] messageVariables);

        ValidationError GetError(ErrorMessage errorMessage, int line = 0, int start = 0, int end = 0, params string[] messageVariables);

        ValidationError GetError(int errorMessageId, int line = 0, int start = 0, int end = 0, params object[] messageVariables);

        ValidationError GetError(ErrorMessage errorMessage, int line = 0, int start = 0, int end = 0, params object[] messageVariables);
    }
}
