// Stand-in for the metering server's mobile API, which can't be had here: users, sessions, quick
// links, datapoints and readings kept in memory, and the answer to each call computed from them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace MobileApiServer
{
    public class MobileApiStore
    {
        /// <summary>
        /// The text the app recognises as an expired session (ServiceConstant.SessionExpiredMessage).
        /// </summary>
        public const string InvalidToken = "Invalid Session-Token";

        private readonly object _lock = new object();
        private readonly SeedData _data;
        private readonly Dictionary<string, string> _sessions = new Dictionary<string, string>();

        public MobileApiStore(SeedData data)
        {
            _data = data;
        }

        /// <summary>
        /// While set, every call answers HTTP 503, as the host of a stopped server application
        /// does (the app then reports an invalid service response).
        /// </summary>
        public bool Unavailable { get; set; }

        /// <summary>
        /// The data held; a test may change it between the app's calls.
        /// </summary>
        public SeedData Data => _data;

        public ApiReply Login(string username, string password, string language)
        {
            lock (_lock)
            {
                var user = _data.Users.FirstOrDefault(u => u.UserName == username);
                if (user == null || user.Password != password)
                {
                    var german = language != null && language.StartsWith("de", StringComparison.OrdinalIgnoreCase);
                    return Fail(german ? "Benutzername oder Passwort ungültig" : "Invalid username or password");
                }

                var token = Guid.NewGuid().ToString("N");
                _sessions[token] = user.UserName;
                return new ApiReply { Code = 0, Msg = token };
            }
        }

        public ApiReply Logout(string token)
        {
            lock (_lock)
            {
                if (token == null || !_sessions.Remove(token))
                {
                    return Fail(InvalidToken);
                }

                return new ApiReply { Code = 0, Msg = "Logged out" };
            }
        }

        public ApiReply QuickLinks(string token)
        {
            lock (_lock)
            {
                if (!IsSession(token))
                {
                    return Fail(InvalidToken);
                }

                var links = _data.QuickLinks.Select(l => new { l.Id, l.Name, l.Type, l.Color, l.Path }).ToList();
                return new ApiReply { Code = 0, Msg = links };
            }
        }

        /// <summary>
        /// The link's datapoints; Start is the earliest reading held for them, End now or the
        /// latest reading if that is later.
        /// </summary>
        public ApiReply Matrix(string token, string nodeId)
        {
            lock (_lock)
            {
                if (!IsSession(token))
                {
                    return Fail(InvalidToken);
                }

                var link = long.TryParse(nodeId, NumberStyles.Integer, CultureInfo.InvariantCulture, out var id)
                    ? _data.QuickLinks.FirstOrDefault(l => l.Id == id)
                    : null;
                if (link == null)
                {
                    return Fail($"Unknown quick link: {nodeId}");
                }

                var datapoints = link.DatapointIds
                    .Select(dpId => _data.Datapoints.FirstOrDefault(d => d.ID == dpId))
                    .Where(d => d != null)
                    .Select(d => d.Copy())
                    .ToList();
                var timestamps = datapoints
                    .SelectMany(d => d.Values.Concat(d.EntryValues).Concat(d.CountValues).Concat(d.EntryCountValues))
                    .Select(r => r.Timestamp)
                    .ToList();
                var end = Math.Max(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), timestamps.DefaultIfEmpty(0).Max());
                var start = timestamps.Count > 0 ? timestamps.Min() : end;

                return new ApiReply { Code = 0, Msg = new { QuickLinkId = link.Id, Start = start, End = end, Data = datapoints } };
            }
        }

        /// <summary>
        /// Stores the four readings of one acquisition (form fields as the app sends them, numbers
        /// with a dot). A reading with timestamp 0 was not sent and is skipped; one with the same
        /// timestamp as a held reading replaces it.
        /// </summary>
        public ApiReply SaveData(string token, IDictionary<string, string> form)
        {
            lock (_lock)
            {
                if (!IsSession(token))
                {
                    return Fail(InvalidToken);
                }

                if (!TryLong(form, "datapointID", out var dpId))
                {
                    return Fail("Invalid datapointID");
                }

                var datapoint = _data.Datapoints.FirstOrDefault(d => d.ID == dpId);
                if (datapoint == null)
                {
                    return Fail($"Unknown datapoint: {dpId}");
                }

                var readings = new[]
                {
                    (List: datapoint.CountValues, Value: "countValue", Time: "countValueTimestamp"),
                    (List: datapoint.EntryCountValues, Value: "entryCountValue", Time: "entryCountTimestamp"),
                    (List: datapoint.EntryValues, Value: "entryValue", Time: "entryValueTimestamp"),
                    (List: datapoint.Values, Value: "value", Time: "valueTimestamp"),
                };
                var parsed = new List<(List<Reading> List, Reading Reading)>();
                foreach (var r in readings)
                {
                    if (!TryLong(form, r.Time, out var timestamp))
                    {
                        return Fail($"Invalid {r.Time}");
                    }

                    if (!form.TryGetValue(r.Value, out var text) ||
                        !double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                    {
                        return Fail($"Invalid {r.Value}");
                    }

                    if (timestamp != 0)
                    {
                        parsed.Add((r.List, new Reading { Timestamp = timestamp, Value = value }));
                    }
                }

                foreach (var p in parsed)
                {
                    p.List.RemoveAll(x => x.Timestamp == p.Reading.Timestamp);
                    var index = p.List.FindIndex(x => x.Timestamp > p.Reading.Timestamp);
                    p.List.Insert(index < 0 ? p.List.Count : index, p.Reading);
                }

                return new ApiReply { Code = 0, Msg = $"{parsed.Count} readings stored for datapoint {dpId}" };
            }
        }

        private bool IsSession(string token)
        {
            return token != null && _sessions.ContainsKey(token);
        }

        private static bool TryLong(IDictionary<string, string> form, string key, out long value)
        {
            value = 0;
            return form.TryGetValue(key, out var text) &&
                long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }

        private static ApiReply Fail(string message)
        {
            return new ApiReply { Code = 1, Msg = message };
        }
    }
}
