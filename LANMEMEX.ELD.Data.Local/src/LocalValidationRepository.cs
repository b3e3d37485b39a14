/*
 * Turns the validation tables read through ValidationDataAccess into error messages, lookup lists,
 * event codes, states and file line definitions. Results and compiled regexes live in two static
 * MemoryCache instances, so every repository instance in the process shares them. Each list method
 * first checks ResultCache under a key from GetLookupKey; on a miss it queries, maps the rows and
 * adds the list for ten minutes. The single-item getters filter those cached lists. Building event
 * codes and states calls GetGenericLookupValue for every row, so it also fills the event type or
 * country cache.
 */
using LANMEMEX.ELD.Models;
using LANMEMEX.ELD.Models.CSV;
using LANMEMEX.ELD.Models.Interfaces;
using LANMEMEX.ELD.Models.Lookups;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Runtime.Caching;
using System.Web;

namespace LANMEMEX.ELD.Data.Local
{
    public class LocalValidationRepository : IValidationRepository
    {
        /// <summary>
        /// Decides whether a lookup key can also serve as a numeric ID; a key such as "A1", "-5" or
        /// "" does not match and gets a null ID.
        /// </summary>
        private static Regex IsInt = new Regex(@"^\d+$", RegexOptions.Compiled);

        /// <summary>
        /// Both caches are static and built in the type initializer, so entries outlive any one
        /// repository object.
        /// </summary>
        private static MemoryCache RegexCache { get; set; }
        private static MemoryCache ResultCache { get; set; }

        static LocalValidationRepository()
        {
            RegexCache = new MemoryCache("regex_cache");
            ResultCache = new MemoryCache("result_cache");
        }

        /// <summary>
        /// The pattern text is the cache key, so value definitions with the same regexp share one
        /// compiled Regex, kept for one hour from when it was first added. MemoryCache.Add does not
        /// overwrite an existing key.
        /// </summary>
        private static Regex LoadRegex(string pattern)
        {
            if (!RegexCache.Contains(pattern))
            {
                RegexCache.Add(pattern, new Regex(pattern, RegexOptions.Compiled), DateTimeOffset.Now.AddHours(1));
            }
            return RegexCache[pattern] as Regex;
        }

        private string GetLookupKey(string function, params object[] ps)
        {
            // Array arguments are joined with "+" and the rest with "|", so GetGenericLookupValues
            // with State yields "GetGenericLookupValues-State". An array that is
            // not object[] (for example int[]) makes the as cast null, and a null argument throws
            // on GetType.
            return $"{function}-{String.Join("|", ps.Select(x => x.GetType().IsArray ? String.Join("+", x as object[]) : x))}";
        }

        #region IValidationRepository Members

        /// <summary>
        /// Each variable is HTML-encoded and then substituted into the stored description and
        /// detail through string.Format placeholders. Single throws unless the message query
        /// returns exactly one row.
        /// </summary>
        public ValidationError GetError(int errorMessageId, int line = 0, int start = 0, int end = 0, params string[] messageVariables)
        {
            messageVariables = messageVariables.Select(x => HttpUtility.HtmlEncode(x)).ToArray();
            return ValidationDataAccess.getErrorMessage(errorMessageId).AsEnumerable().Select(e => new ValidationError()
            {
                Line = line,
                Start = start,
                End = end,
                ErrorType = (ValidationStatus)Convert.ToInt32(e["error_type_id"]),
                Message = string.Format(e.Field<string>("description"), messageVariables),
                Detail = string.Format(e["detail"] as string, messageVariables),
                GroupByText = e["group_by_txt"] as string,
                MessageId = Convert.ToInt32(e["error_message_id"])
            }).Single();
        }

        /// <summary>
        /// Only string variables are encoded; other values reach string.Format as they are. For
        /// example, { "&lt;b&gt;", 5 } becomes { "&amp;lt;b&amp;gt;", 5 }.
        /// </summary>
        public ValidationError GetError(int errorMessageId, int line = 0, int start = 0, int end = 0, params object[] messageVariables)
        {
            messageVariables = messageVariables.Select(x => x is string ? HttpUtility.HtmlEncode(x as string) : x).ToArray();
            return ValidationDataAccess.getErrorMessage(errorMessageId).AsEnumerable().Select(e => new ValidationError()
            {
                Line = line,
                Start = start,
                End = end,
                ErrorType = (ValidationStatus)Convert.ToInt32(e["error_type_id"]),
                Message = string.Format(e.Field<string>("description"), messageVariables),
                Detail = string.Format(e["detail"] as string, messageVariables),
                GroupByText = e["group_by_txt"] as string,
                MessageId = Convert.ToInt32(e["error_message_id"])
            }).Single();
        }

        /// <summary>
        /// Casts the enum to its numeric message id. The compiler picks the string[] or object[]
        /// overload from the argument types.
        /// </summary>
        public ValidationError GetError(ErrorMessage errorMessage, int line = 0, int start = 0, int end = 0, params string[] messageVariables)
        {
            return GetError((int)errorMessage, line, start, end, messageVariables);
        }

        public ValidationError GetError(ErrorMessage errorMessage, int line = 0, int start = 0, int end = 0, params object[] messageVariables)
        {
            return GetError((int)errorMessage, line, start, end, messageVariables);
        }

        /// <summary>
        /// Both the event type ID and the key must match; with no match the result is null.
        /// </summary>
        public EventCode GetEventCode(int eventTypeId, string eventCode)
        {
            return GetEventCodes()
                .Where(x => x.EventType.ID == eventTypeId && x.Key == eventCode)
                .FirstOrDefault();
        }

        public IEnumerable<EventCode> GetEventCodes()
        {
            LookupSet lookup = LookupSet.EventCode;
            // There are no extra arguments, so the key is "GetEventCodes-".
            string cacheKey = GetLookupKey(nameof(GetEventCodes));

            if (ResultCache.Contains(cacheKey))
            {
                // If the cached entry is not of the expected type, the cast throws. The empty
                // catch then falls through, and the list is rebuilt from the database.
                try
                {
                    return (IEnumerable<EventCode>)ResultCache[cacheKey];
                }
                catch { }
            }

            // ID comes from Convert.ToInt32 on lookup_key, so an event code key that is not
            // numeric throws here. EventType is matched by attribute1 against the EventType lookup
            // set, which goes through the generic lookup cache.
            List<EventCode> codes = ValidationDataAccess.getLookupSetValues((int)lookup, "N")
                .AsEnumerable().Select(s => new EventCode()
                {
                    Key = s.Field<string>("lookup_key"),
                    Description = s.Field<string>("lookup_value"),
                    ID = Convert.ToInt32(s["lookup_key"]),
                    EventType = GetGenericLookupValue(LookupSet.EventType, s["attribute1"] as string),
                    ShortDescription = string.IsNullOrWhiteSpace(s["lookup_value_short"] as string) ?
                        s.Field<string>("lookup_value") :
                        s.Field<string>("lookup_value_short")
                }).ToList();

            // The expiry is absolute, ten minutes from now. The stored object is the same list
            // that is returned to the caller.
            ResultCache.Add(cacheKey, codes, DateTimeOffset.Now.AddMinutes(10));

            return codes;
        }

        public GenericLookupValue GetGenericLookupValue(LookupSet lookup, string key)
        {
            return GetGenericLookupValues(lookup)
                .Where(x => x.Key == key)
                .FirstOrDefault();
        }

        public IEnumerable<GenericLookupValue> GetGenericLookupValues(LookupSet lookup)
        {
            string cacheKey = GetLookupKey(nameof(GetGenericLookupValues), lookup);

            if (ResultCache.Contains(cacheKey))
            {
                try
                {
                    return (IEnumerable<GenericLookupValue>)ResultCache[cacheKey];
                }
                catch { }
            }

            // ShortDescription falls back to lookup_value when lookup_value_short is null, empty
            // or whitespace.
            List<GenericLookupValue> values = ValidationDataAccess.getLookupSetValues((int)lookup, "N")
                .AsEnumerable()
                .Select(v => new GenericLookupValue()
                {
                    Key = v.Field<string>("lookup_key"),
                    Description = v.Field<string>("lookup_value"),
                    ID = !IsInt.IsMatch(v.Field<string>("lookup_key")) ?
                       (int?)null :
                       (int?)Convert.ToInt32(v.Field<string>("lookup_key")),
                    ShortDescription =
                       string.IsNullOrWhiteSpace(v["lookup_value_short"] as string) ?
                       v.Field<string>("lookup_value") :
                       v.Field<string>("lookup_value_short")
                })
                .ToList();
            ResultCache.Add(cacheKey, values, DateTimeOffset.Now.AddMinutes(10));
            return values;
        }

        public DateTimeOffset GetLastRepositoryUpdateDate()
        {
            throw new NotImplementedException();
        }

        public State GetState(string stateCode)
        {
            return GetStates()
                .Where(x => x.Key == stateCode)
                .FirstOrDefault();
        }

        public IEnumerable<State> GetStates()
        {
            LookupSet lookup = LookupSet.State;
            // This key does not depend on the lookup set, because GetStates always reads
            // LookupSet.State.
            string cacheKey = GetLookupKey(nameof(GetStates));

            if (ResultCache.Contains(cacheKey))
            {
                try
                {
                    return (IEnumerable<State>)ResultCache[cacheKey];
                }
                catch { }
            }
            
            // Country is null when attribute1 is missing or has no match in the Country lookup
            // set.
            List<State> states = ValidationDataAccess.getLookupSetValues((int)lookup, "N")
                .AsEnumerable()
                .Select(s => new State()
                {
                    Key = s.Field<string>("lookup_key"),
                    Description = s.Field<string>("lookup_value"),
                    Country = GetGenericLookupValue(LookupSet.Country, s["attribute1"] as string)
                }).ToList();

            ResultCache.Add(cacheKey, states, DateTimeOffset.Now.AddMinutes(10));
            return states;
        }

        public LineDefinition GetLineDefinition(LineType lineType)
        {
            // The LineType enum is formatted by its name in the key, so each line type gets its
            // own cache entry.
            string cacheKey = GetLookupKey(nameof(GetLineDefinition), lineType);

            if (ResultCache.Contains(cacheKey))
            {
                try
                {
                    return (LineDefinition)ResultCache[cacheKey];
                }
                catch { }
            }
            
            // The line query must return exactly one row, or Single throws. Value rows are queried
            // by lineType, not by line_id. ValidValues holds only the lookup keys, read on each
            // build without ResultCache. A null regexp_text gives a null Pattern. Min and Max are
            // null unless the column holds a decimal. A missing error message id becomes -1.
            LineDefinition d = ValidationDataAccess.getFileLine((int)lineType).AsEnumerable()
                .Select(l => new LineDefinition()
                {
                    Id = Convert.ToInt32(l["line_id"]),
                    Description = l.Field<string>("description"),
                    Required = l.Field<string>("required_flag") == "Y",
                    ValueCount = Convert.ToInt32(l["value_count"]),
                    ValueDefinitions = ValidationDataAccess.getFileLineValues((int)lineType, "N")
                    .AsEnumerable()
                    .Select(v => new ValueDefinition
                    {
                        Id = Convert.ToInt32(v["value_id"]),
                        Position = Convert.ToInt32(v["position"]),
                        Description = v.Field<string>("description"),
                        Required = v.Field<string>("required_flag") == "Y",
                        Min = v["min_length"] as decimal?,
                        Max = v["max_length"] as decimal?,
                        Pattern = v["regexp_text"] is string ? LoadRegex(v["regexp_text"] as string) : null,
                        RegexPattern = v["regexp_text"] as string,
                        ValidValues = v["lookup_id"] == DBNull.Value ? null :
                            ValidationDataAccess.getLookupSetValues(Convert.ToInt32(v["lookup_id"]), "N")
                            .AsEnumerable().Select(lv => lv.Field<string>("lookup_key")).ToArray(),
                        DataType = (DataType)(Convert.ToInt32(v["data_type_id"])),
                        DataTypeErrorMessageId = v["data_type_error_message_id"] == DBNull.Value ?
                            -1 : Convert.ToInt32(v["data_type_error_message_id"]),
                        FormatErrorMessageId = v["regexp_error_message_id"] == DBNull.Value ?
                            -1 : Convert.ToInt32(v["regexp_error_message_id"]),
                        RequiredErrorMessageId = v["required_error_message_id"] == DBNull.Value ?
                            -1 : Convert.ToInt32(v["required_error_message_id"]),
                        LengthErrorMessageId = v["length_error_message_id"] == DBNull.Value ?
                            -1 : Convert.ToInt32(v["length_error_message_id"]),
                        ValidValuesErrorMessageId = v["lookup_error_message_id"] == DBNull.Value ?
                            -1 : Convert.ToInt32(v["lookup_error_message_id"])
                    }).ToList()
                }).Single();

            // The cached definition holds references to the shared compiled regexes from
            // RegexCache.
            ResultCache.Add(cacheKey, d, DateTimeOffset.Now.AddMinutes(10));

            return d;
        }

        public void UpdateRepository()
        {
            throw new NotImplementedException();
        }

        public bool UpdateRequired()
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
