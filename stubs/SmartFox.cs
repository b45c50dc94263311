// Stand-in for the SmartFoxServer 2X client (Sfs2X): real typed containers, requests kept in an outbox, server replies/events handed in by the host or a test.
//
// Host/test hooks (all on Sfs2X.SmartFox):
//   static SmartFox Last                                  the client most recently created
//   static event Action<SmartFox, IRequest> RequestSent   raised by every Send (the host prints it)
//   static bool ConnectSucceeds = true                    what Connect answers in its CONNECTION event
//   List<IRequest> Outbox                                 every request sent, in order
//   void Enqueue(BaseEvent evt); void Enqueue(string type, IDictionary args)
//   void EnqueueFromJson(string type, string json)
// Events wait in a queue and reach the listeners at ProcessEvents (at once when ThreadSafeMode is false).
// The type may be the constant's value ("extensionResponse") or its name ("EXTENSION_RESPONSE").
// When an event is delivered the client's state follows it first: CONNECTION sets IsConnected,
// CONNECTION_LOST clears the session, LOGIN sets MySelf, ROOM_JOIN sets LastJoinedRoom (joined),
// USER_EXIT_ROOM of me marks the room left, BUDDY_* events keep BuddyManager.
//
// JSON shapes for EnqueueFromJson (keys are optional; a missing one gets the default shown):
//   connection        {"success": true}                                       default true
//   connectionLost    {"reason": "idle"}                                      default "unknown"
//   login             {"user": {"id": 1, "name": "18000123"}, "data": {...}}  user: last LoginRequest name, id 1
//   loginError, roomJoinError, roomCreationError, invitationReplyError, buddyError
//                     {"errorCode": 19, "errorMessage": "..."}                errorCode is a short; 0, ""
//   extensionResponse {"cmd": "ig", "params": {...}, "room": ROOM}            cmd "", params {}
//   roomJoin, roomAdd {"room": ROOM}                                          {"id": 1, "name": "room1"}
//   userEnterRoom, userExitRoom {"user": USER, "room": ROOM}                  me, LastJoinedRoom
//   roomFindResult    {"rooms": [ROOM, ...]}      userFindResult {"users": [USER, ...]}     default []
//   privateMessage, moderatorMessage {"message": "/pg_rm", "sender": USER, "data": {...}}
//   invitation        {"invitation": {"id": 1, "inviter": USER, "secondsForAnswer": 60, "params": {"ri": 12, "pw": "x"}}}
//   invitationReply   {"reply": "accept" | "refuse", "invitee": USER, "data": {...}}        accept
//   buddyListInit     {"buddyList": [BUDDY, ...], "myVariables": {"$__BV_NICKNAME__": "Bob", "$cn": "500"}}
//   buddyAdd, buddyRemove, buddyOnlineStateUpdate, buddyVariablesUpdate
//                     {"buddy": BUDDY, "isItMe": false, "myVariables": {...}}  (myVariables: my own, merged)
//   USER  = {"id": 7, "name": "18000777"}, or just "18000777" (id -1) or 7
//   ROOM  = {"id": 12, "name": "NR1_ab", "isJoined": true}, or just 12; LastJoinedRoom's id gives that object
//   BUDDY = {"id": 3, "name": "18000777", "nickName": "Ann", "online": true, "variables": {"$pi": 2, "$cn": "900"}}
//           a buddy already in the list (same name) is updated in place; a variable set to null is removed.
// Any other key: JSON object -> SFSObject, array -> int[]/long[]/double[]/string[]/bool[] or SFSArray,
// whole number -> int (long when larger), other number -> double.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Invitation;
using Sfs2X.Entities.Managers;
using Sfs2X.Entities.Match;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;
using Sfs2X.Requests.Game;
using Sfs2X.Util;

namespace Sfs2X
{
    public class SmartFox
    {
        private static readonly Dictionary<string, string> EventNames = BuildEventNames();
        private readonly Queue<Func<BaseEvent>> queue = new Queue<Func<BaseEvent>>();
        private readonly Dictionary<string, List<EventListenerDelegate>> listeners = new Dictionary<string, List<EventListenerDelegate>>();
        private readonly SFSBuddyManager buddies = new SFSBuddyManager();
        private string lastLoginName;

        public SmartFox(bool debug)
        {
            Debug = debug;
            Last = this;
        }

        public static SmartFox Last { get; private set; }
        public static event Action<SmartFox, IRequest> RequestSent;
        public static bool ConnectSucceeds { get; set; } = true;
        public List<IRequest> Outbox { get; } = new List<IRequest>();
        public bool Debug { get; }
        public bool ThreadSafeMode { get; set; } = true;
        public bool IsConnected { get; private set; }
        public User MySelf { get; set; }
        public Room LastJoinedRoom { get; set; }
        public IBuddyManager BuddyManager => buddies;
        public ConfigData Config { get; private set; }

        public void AddEventListener(string eventType, EventListenerDelegate listener)
        {
            if (!listeners.TryGetValue(eventType, out List<EventListenerDelegate> list))
            {
                listeners[eventType] = list = new List<EventListenerDelegate>();
            }
            list.Add(listener);
        }

        public void RemoveEventListener(string eventType, EventListenerDelegate listener)
        {
            if (listeners.TryGetValue(eventType, out List<EventListenerDelegate> list))
            {
                list.Remove(listener);
            }
        }

        /// <summary>
        /// cfg is only stored: no socket is opened to Host and Port, and the CONNECTION event is
        /// queued at once. SmartFoxServer's client reports it only after the server has answered.
        /// </summary>
        public void Connect(ConfigData cfg)
        {
            Config = cfg;
            Enqueue(SFSEvent.CONNECTION, new Dictionary<string, object> { ["success"] = ConnectSucceeds });
        }

        public void Disconnect()
        {
            Reset();
            Enqueue(SFSEvent.CONNECTION_LOST, new Dictionary<string, object> { ["reason"] = "manual" });
        }

        /// <summary>
        /// Nothing is checked or transmitted. Besides filling Outbox and raising RequestSent, the
        /// only effect is that a LoginRequest's name becomes the default user of the next LOGIN
        /// event that carries none.
        /// </summary>
        public void Send(IRequest request)
        {
            if (request is LoginRequest login)
            {
                lastLoginName = login.UserName;
            }
            Outbox.Add(request);
            RequestSent?.Invoke(this, request);
        }

        /// <summary>Delivers the events queued so far, in order; events queued meanwhile wait for the next call.</summary>
        public void ProcessEvents()
        {
            int count;
            lock (queue)
            {
                count = queue.Count;
            }
            for (int i = 0; i < count; i++)
            {
                Func<BaseEvent> next;
                lock (queue)
                {
                    if (queue.Count == 0)
                    {
                        return;
                    }
                    next = queue.Dequeue();
                }
                Deliver(next());
            }
        }

        public void Enqueue(BaseEvent evt) => Push(() => evt);

        public void Enqueue(string type, IDictionary args)
        {
            string t = EventType(type);
            Dictionary<string, object> p = new Dictionary<string, object>();
            if (args != null)
            {
                foreach (DictionaryEntry e in args)
                {
                    p[e.Key.ToString()] = e.Value;
                }
            }
            Push(() => MakeEvent(t, p));
        }

        public void EnqueueFromJson(string type, string json)
        {
            string t = EventType(type);
            JsonElement root = SFSJson.Parse(json);
            if (root.ValueKind != JsonValueKind.Object)
            {
                throw new ArgumentException("event JSON must be an object", nameof(json));
            }
            Push(() => MakeEvent(t, FromJson(root)));
        }

        private void Push(Func<BaseEvent> make)
        {
            if (!ThreadSafeMode)
            {
                Deliver(make());
                return;
            }
            lock (queue)
            {
                queue.Enqueue(make);
            }
        }

        private static BaseEvent MakeEvent(string type, IDictionary p)
        {
            return type.StartsWith("buddy", StringComparison.Ordinal) ? new SFSBuddyEvent(type, p) : new SFSEvent(type, p);
        }

        private void Deliver(BaseEvent evt)
        {
            evt.Target = this;
            if (evt.Params == null)
            {
                evt.Params = new Dictionary<string, object>();
            }
            // Defaults are filled before the state changes and before listeners run, whereas
            // SmartFoxServer's events carry only what the server sent. For example, a bare
            // roomJoin becomes room1 with id 1, and by the time a listener reads it that room is
            // already marked joined and is LastJoinedRoom.
            Complete(evt.Type, evt.Params);
            Apply(evt.Type, evt.Params);
            if (listeners.TryGetValue(evt.Type, out List<EventListenerDelegate> list))
            {
                foreach (EventListenerDelegate listener in list.ToArray())
                {
                    listener(evt);
                }
            }
        }

        private void Complete(string t, IDictionary p)
        {
            if (t == SFSEvent.CONNECTION)
            {
                Default(p, "success", true);
            }
            else if (t == SFSEvent.CONNECTION_LOST)
            {
                Default(p, "reason", "unknown");
            }
            else if (t == SFSEvent.LOGIN)
            {
                Default(p, "user", new SFSUser(1, string.IsNullOrEmpty(lastLoginName) ? "Guest#1" : lastLoginName));
            }
            else if (t == SFSEvent.EXTENSION_RESPONSE)
            {
                Default(p, "cmd", "");
                Default(p, "params", new SFSObject());
            }
            else if (t == SFSEvent.ROOM_JOIN || t == SFSEvent.ROOM_ADD)
            {
                Default(p, "room", new SFSRoom(1, "room1"));
            }
            else if (t == SFSEvent.USER_ENTER_ROOM || t == SFSEvent.USER_EXIT_ROOM)
            {
                Default(p, "user", MySelf);
                Default(p, "room", LastJoinedRoom);
            }
            else if (t == SFSEvent.USER_FIND_RESULT)
            {
                Default(p, "users", new List<User>());
            }
            else if (t == SFSEvent.ROOM_FIND_RESULT)
            {
                Default(p, "rooms", new List<Room>());
            }
            else if (t == SFSEvent.PRIVATE_MESSAGE || t == SFSEvent.MODERATOR_MESSAGE)
            {
                Default(p, "message", "");
                Default(p, "sender", new SFSUser(-1, ""));
            }
            else if (t == SFSEvent.INVITATION_REPLY)
            {
                Default(p, "reply", InvitationReply.ACCEPT);
                Default(p, "invitee", new SFSUser(-1, ""));
            }
            else if (t == SFSBuddyEvent.BUDDY_LIST_INIT)
            {
                Default(p, "buddyList", new List<Buddy>());
                Default(p, "myVariables", new List<BuddyVariable>());
            }
            else if (t.EndsWith("Error", StringComparison.Ordinal))
            {
                Default(p, "errorCode", (short)0);
                Default(p, "errorMessage", "");
            }
        }

        private static void Default(IDictionary p, string key, object value)
        {
            if (p[key] == null)
            {
                p[key] = value;
            }
        }

        private void Apply(string t, IDictionary p)
        {
            if (t == SFSEvent.CONNECTION)
            {
                IsConnected = Convert.ToBoolean(p["success"], CultureInfo.InvariantCulture);
            }
            else if (t == SFSEvent.CONNECTION_LOST)
            {
                Reset();
            }
            else if (t == SFSEvent.LOGIN)
            {
                MySelf = p["user"] as User;
            }
            else if (t == SFSEvent.ROOM_JOIN && p["room"] is Room room)
            {
                // Any roomJoin marks the previous room as left here, whatever RoomIdToLeave the
                // JoinRoomRequest had. In SmartFoxServer, a negative roomIdToLeave keeps the
                // previous room joined.
                if (LastJoinedRoom != null && LastJoinedRoom != room)
                {
                    LastJoinedRoom.IsJoined = false;
                }
                room.IsJoined = true;
                LastJoinedRoom = room;
            }
            else if (t == SFSEvent.USER_EXIT_ROOM && p["room"] is Room left)
            {
                User user = p["user"] as User;
                // The user can be null only while MySelf is null, because Complete fills in MySelf
                // first; in that case the room counts as left by me.
                if (user == null || (MySelf != null && user.Id == MySelf.Id))
                {
                    left.IsJoined = false;
                }
            }
            else if (t == SFSBuddyEvent.BUDDY_LIST_INIT)
            {
                buddies.BuddyList = new List<Buddy>((IEnumerable<Buddy>)p["buddyList"]);
                buddies.MyVariables = new List<BuddyVariable>((IEnumerable<BuddyVariable>)p["myVariables"]);
                buddies.Inited = true;
                return;
            }
            else if (t == SFSBuddyEvent.BUDDY_ADD && p["buddy"] is Buddy added && buddies.GetBuddyByName(added.Name) == null)
            {
                buddies.BuddyList.Add(added);
            }
            else if (t == SFSBuddyEvent.BUDDY_REMOVE && p["buddy"] is Buddy removed)
            {
                buddies.BuddyList.RemoveAll(b => b.Name == removed.Name);
            }
            if (p["myVariables"] is IEnumerable<BuddyVariable> mine)
            {
                foreach (BuddyVariable v in mine)
                {
                    buddies.SetMyVariable(v);
                }
            }
        }

        private void Reset()
        {
            IsConnected = false;
            if (LastJoinedRoom != null)
            {
                LastJoinedRoom.IsJoined = false;
            }
            LastJoinedRoom = null;
            MySelf = null;
            buddies.Clear();
        }

        // ---- JSON to typed event params ----

        private Dictionary<string, object> FromJson(JsonElement root)
        {
            Dictionary<string, object> p = new Dictionary<string, object>();
            foreach (JsonProperty prop in root.EnumerateObject())
            {
                p[prop.Name] = FromJson(prop.Name, prop.Value);
            }
            return p;
        }

        private object FromJson(string key, JsonElement e)
        {
            if (e.ValueKind == JsonValueKind.Null)
            {
                return null;
            }
            switch (key)
            {
                case "user":
                case "sender":
                case "inviter":
                case "invitee":
                    return ToUser(e);
                case "users":
                    return ListOf(e, ToUser);
                case "room":
                    return ToRoom(e);
                case "rooms":
                    return ListOf(e, ToRoom);
                case "buddy":
                    return ToBuddy(e);
                case "buddyList":
                    return ListOf(e, ToBuddy);
                case "myVariables":
                    return ToBuddyVariables(e);
                case "invitation":
                    return ToInvitation(e);
                case "reply":
                    return ToReply(e);
                case "errorCode":
                    return Convert.ToInt16(SFSJson.Value(e), CultureInfo.InvariantCulture);
                default:
                    return SFSJson.Value(e);
            }
        }

        private static List<T> ListOf<T>(JsonElement e, Func<JsonElement, T> make)
        {
            List<T> list = new List<T>();
            if (e.ValueKind == JsonValueKind.Array)
            {
                foreach (JsonElement x in e.EnumerateArray())
                {
                    list.Add(make(x));
                }
            }
            else
            {
                list.Add(make(e));
            }
            return list;
        }

        private static JsonElement? Prop(JsonElement e, string key)
        {
            return e.ValueKind == JsonValueKind.Object && e.TryGetProperty(key, out JsonElement v) && v.ValueKind != JsonValueKind.Null ? v : (JsonElement?)null;
        }

        private static int Int(JsonElement e, string key, int dflt)
        {
            JsonElement? v = Prop(e, key);
            return v.HasValue ? Convert.ToInt32(SFSJson.Value(v.Value), CultureInfo.InvariantCulture) : dflt;
        }

        private static string Str(JsonElement e, string key, string dflt)
        {
            JsonElement? v = Prop(e, key);
            return v.HasValue ? (v.Value.ValueKind == JsonValueKind.String ? v.Value.GetString() : v.Value.GetRawText()) : dflt;
        }

        private static User ToUser(JsonElement e)
        {
            if (e.ValueKind == JsonValueKind.String)
            {
                return new SFSUser(-1, e.GetString());
            }
            if (e.ValueKind == JsonValueKind.Number)
            {
                return new SFSUser(e.GetInt32(), e.GetInt32().ToString(CultureInfo.InvariantCulture));
            }
            return new SFSUser(Int(e, "id", -1), Str(e, "name", ""));
        }

        private Room ToRoom(JsonElement e)
        {
            int id = e.ValueKind == JsonValueKind.Number ? e.GetInt32() : Int(e, "id", 1);
            string name = Str(e, "name", null);
            Room room = LastJoinedRoom != null && LastJoinedRoom.Id == id ? LastJoinedRoom : new SFSRoom(id, name ?? "room" + id);
            if (name != null)
            {
                room.Name = name;
            }
            JsonElement? joined = Prop(e, "isJoined");
            if (joined.HasValue)
            {
                room.IsJoined = joined.Value.GetBoolean();
            }
            return room;
        }

        private Buddy ToBuddy(JsonElement e)
        {
            string name = e.ValueKind == JsonValueKind.String ? e.GetString() : Str(e, "name", "");
            SFSBuddy buddy = buddies.GetBuddyByName(name) as SFSBuddy ?? new SFSBuddy(Int(e, "id", -1), name);
            JsonElement? online = Prop(e, "online") ?? Prop(e, "isOnline");
            if (online.HasValue)
            {
                buddy.IsOnline = online.Value.GetBoolean();
            }
            string nick = Str(e, "nickName", null);
            if (nick != null)
            {
                buddy.SetVariable(new SFSBuddyVariable(ReservedBuddyVariables.BV_NICKNAME, nick));
            }
            JsonElement? vars = Prop(e, "variables");
            if (vars.HasValue)
            {
                foreach (BuddyVariable v in ToBuddyVariables(vars.Value))
                {
                    buddy.SetVariable(v);
                }
            }
            return buddy;
        }

        private static List<BuddyVariable> ToBuddyVariables(JsonElement e)
        {
            List<BuddyVariable> list = new List<BuddyVariable>();
            if (e.ValueKind == JsonValueKind.Object)
            {
                foreach (JsonProperty prop in e.EnumerateObject())
                {
                    list.Add(new SFSBuddyVariable(prop.Name, SFSJson.Value(prop.Value)));
                }
            }
            return list;
        }

        private Invitation ToInvitation(JsonElement e)
        {
            JsonElement? inviter = Prop(e, "inviter");
            ISFSObject args = Prop(e, "params") is JsonElement p ? SFSJson.Value(p) as ISFSObject : null;
            return new SFSInvitation(inviter.HasValue ? ToUser(inviter.Value) : null, MySelf, Int(e, "secondsForAnswer", 60), args ?? new SFSObject())
            {
                Id = Int(e, "id", 1)
            };
        }

        private static InvitationReply ToReply(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.True:
                    return InvitationReply.ACCEPT;
                case JsonValueKind.False:
                    return InvitationReply.REFUSE;
                case JsonValueKind.Number:
                    return (InvitationReply)e.GetInt32();
                default:
                    return Enum.Parse<InvitationReply>(e.GetString(), true);
            }
        }

        private static Dictionary<string, string> BuildEventNames()
        {
            Dictionary<string, string> names = new Dictionary<string, string>();
            foreach (Type type in new[] { typeof(SFSEvent), typeof(SFSBuddyEvent) })
            {
                foreach (FieldInfo f in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    string value = (string)f.GetValue(null);
                    names[Norm(f.Name)] = value;
                    names[Norm(value)] = value;
                }
            }
            return names;
        }

        private static string Norm(string s) => s.Replace("_", "").ToLowerInvariant();

        private static string EventType(string name) => name != null && EventNames.TryGetValue(Norm(name), out string v) ? v : name;
    }
}

namespace Sfs2X.Core
{
    public delegate void EventListenerDelegate(BaseEvent evt);

    public class BaseEvent
    {
        public BaseEvent(string type, IDictionary args)
        {
            Type = type;
            Params = args ?? new Dictionary<string, object>();
        }

        public string Type { get; }
        public IDictionary Params { get; set; }
        public object Target { get; set; }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(Type);
            foreach (DictionaryEntry e in Params)
            {
                sb.Append(' ').Append(e.Key).Append('=').Append(BaseRequest.Show(e.Value));
            }
            return sb.ToString();
        }
    }

    public class SFSEvent : BaseEvent
    {
        public static readonly string CONNECTION = "connection";
        public static readonly string CONNECTION_LOST = "connectionLost";
        public static readonly string LOGIN = "login";
        public static readonly string LOGIN_ERROR = "loginError";
        public static readonly string EXTENSION_RESPONSE = "extensionResponse";
        public static readonly string PRIVATE_MESSAGE = "privateMessage";
        public static readonly string MODERATOR_MESSAGE = "moderatorMessage";
        public static readonly string ROOM_JOIN = "roomJoin";
        public static readonly string ROOM_JOIN_ERROR = "roomJoinError";
        public static readonly string ROOM_ADD = "roomAdd";
        public static readonly string ROOM_CREATION_ERROR = "roomCreationError";
        public static readonly string ROOM_FIND_RESULT = "roomFindResult";
        public static readonly string USER_FIND_RESULT = "userFindResult";
        public static readonly string USER_ENTER_ROOM = "userEnterRoom";
        public static readonly string USER_EXIT_ROOM = "userExitRoom";
        public static readonly string INVITATION = "invitation";
        public static readonly string INVITATION_REPLY = "invitationReply";
        public static readonly string INVITATION_REPLY_ERROR = "invitationReplyError";

        public SFSEvent(string type, IDictionary args) : base(type, args)
        {
        }
    }

    public class SFSBuddyEvent : BaseEvent
    {
        public static readonly string BUDDY_LIST_INIT = "buddyListInit";
        public static readonly string BUDDY_ADD = "buddyAdd";
        public static readonly string BUDDY_REMOVE = "buddyRemove";
        public static readonly string BUDDY_ONLINE_STATE_UPDATE = "buddyOnlineStateUpdate";
        public static readonly string BUDDY_VARIABLES_UPDATE = "buddyVariablesUpdate";
        public static readonly string BUDDY_ERROR = "buddyError";

        public SFSBuddyEvent(string type, IDictionary args) : base(type, args)
        {
        }
    }
}

namespace Sfs2X.Entities.Data
{
    public interface ISFSObject
    {
        bool ContainsKey(string key);
        bool IsNull(string key);
        string[] GetKeys();
        int Size();
        void RemoveElement(string key);
        string ToJson();
        bool GetBool(string key);
        byte GetByte(string key);
        short GetShort(string key);
        int GetInt(string key);
        long GetLong(string key);
        float GetFloat(string key);
        double GetDouble(string key);
        string GetUtfString(string key);
        bool[] GetBoolArray(string key);
        short[] GetShortArray(string key);
        int[] GetIntArray(string key);
        long[] GetLongArray(string key);
        float[] GetFloatArray(string key);
        double[] GetDoubleArray(string key);
        string[] GetUtfStringArray(string key);
        ISFSObject GetSFSObject(string key);
        ISFSArray GetSFSArray(string key);
        void PutNull(string key);
        void PutBool(string key, bool val);
        void PutByte(string key, byte val);
        void PutShort(string key, short val);
        void PutInt(string key, int val);
        void PutLong(string key, long val);
        void PutFloat(string key, float val);
        void PutDouble(string key, double val);
        void PutUtfString(string key, string val);
        void PutBoolArray(string key, bool[] val);
        void PutShortArray(string key, short[] val);
        void PutIntArray(string key, int[] val);
        void PutLongArray(string key, long[] val);
        void PutFloatArray(string key, float[] val);
        void PutDoubleArray(string key, double[] val);
        void PutUtfStringArray(string key, string[] val);
        void PutSFSObject(string key, ISFSObject val);
        void PutSFSArray(string key, ISFSArray val);
    }

    public class SFSObject : ISFSObject
    {
        private readonly OrderedDictionary<string, object> data = new OrderedDictionary<string, object>();

        public SFSObject()
        {
        }

        public static SFSObject NewInstance() => new SFSObject();

        public static SFSObject NewFromJsonData(string json)
        {
            return SFSJson.Value(SFSJson.Parse(json)) as SFSObject ?? throw new ArgumentException("JSON is not an object", nameof(json));
        }

        internal IEnumerable<KeyValuePair<string, object>> Entries => data;
        internal void Set(string key, object val) => data[key] = val;
        private object Get(string key) => key != null && data.TryGetValue(key, out object v) ? v : null;

        public bool ContainsKey(string key) => key != null && data.ContainsKey(key);
        public bool IsNull(string key) => Get(key) == null;
        public string[] GetKeys() => data.Keys.ToArray();
        public int Size() => data.Count;
        public void RemoveElement(string key) => data.Remove(key);
        public string ToJson() => SFSJson.Write(this);
        public override string ToString() => ToJson();

        public bool GetBool(string key) => SFSConvert.Bool(Get(key));
        public byte GetByte(string key) => SFSConvert.Byte(Get(key));
        public short GetShort(string key) => SFSConvert.Short(Get(key));
        /// <summary>
        /// Converts instead of unboxing: a stored long 5 or string "5" reads as 5, and a missing
        /// key reads as 0. SmartFoxServer's client casts the stored value and throws on any other
        /// type.
        /// </summary>
        public int GetInt(string key) => SFSConvert.Int(Get(key));
        public long GetLong(string key) => SFSConvert.Long(Get(key));
        public float GetFloat(string key) => SFSConvert.Float(Get(key));
        public double GetDouble(string key) => SFSConvert.Double(Get(key));
        /// <summary>
        /// A stored number reads as its text here, so 5 gives "5"; SmartFoxServer's client throws
        /// on that cast.
        /// </summary>
        public string GetUtfString(string key) => SFSConvert.String(Get(key));
        public bool[] GetBoolArray(string key) => SFSConvert.Arr(Get(key), SFSConvert.Bool);
        public short[] GetShortArray(string key) => SFSConvert.Arr(Get(key), SFSConvert.Short);
        public int[] GetIntArray(string key) => SFSConvert.Arr(Get(key), SFSConvert.Int);
        public long[] GetLongArray(string key) => SFSConvert.Arr(Get(key), SFSConvert.Long);
        public float[] GetFloatArray(string key) => SFSConvert.Arr(Get(key), SFSConvert.Float);
        public double[] GetDoubleArray(string key) => SFSConvert.Arr(Get(key), SFSConvert.Double);
        public string[] GetUtfStringArray(string key) => SFSConvert.Arr(Get(key), SFSConvert.String);
        public ISFSObject GetSFSObject(string key) => (ISFSObject)Get(key);
        /// <summary>
        /// A typed array stored here, such as EnqueueFromJson makes for a JSON array whose items
        /// are all of one kind, is copied into a new SFSArray. Changes made through the result
        /// therefore do not reach the stored value.
        /// </summary>
        public ISFSArray GetSFSArray(string key) => SFSConvert.Array(Get(key));

        public void PutNull(string key) => Set(key, null);
        public void PutBool(string key, bool val) => Set(key, val);
        public void PutByte(string key, byte val) => Set(key, val);
        public void PutShort(string key, short val) => Set(key, val);
        public void PutInt(string key, int val) => Set(key, val);
        public void PutLong(string key, long val) => Set(key, val);
        public void PutFloat(string key, float val) => Set(key, val);
        public void PutDouble(string key, double val) => Set(key, val);
        public void PutUtfString(string key, string val) => Set(key, val);
        public void PutBoolArray(string key, bool[] val) => Set(key, val);
        public void PutShortArray(string key, short[] val) => Set(key, val);
        public void PutIntArray(string key, int[] val) => Set(key, val);
        public void PutLongArray(string key, long[] val) => Set(key, val);
        public void PutFloatArray(string key, float[] val) => Set(key, val);
        public void PutDoubleArray(string key, double[] val) => Set(key, val);
        public void PutUtfStringArray(string key, string[] val) => Set(key, val);
        public void PutSFSObject(string key, ISFSObject val) => Set(key, val);
        public void PutSFSArray(string key, ISFSArray val) => Set(key, val);
    }

    public interface ISFSArray
    {
        int Size();
        bool IsNull(int index);
        object GetElementAt(int index);
        bool Contains(object obj);
        void RemoveElementAt(int index);
        string ToJson();
        bool GetBool(int index);
        byte GetByte(int index);
        short GetShort(int index);
        int GetInt(int index);
        long GetLong(int index);
        float GetFloat(int index);
        double GetDouble(int index);
        string GetUtfString(int index);
        int[] GetIntArray(int index);
        long[] GetLongArray(int index);
        string[] GetUtfStringArray(int index);
        ISFSObject GetSFSObject(int index);
        ISFSArray GetSFSArray(int index);
        void AddNull();
        void AddBool(bool val);
        void AddByte(byte val);
        void AddShort(short val);
        void AddInt(int val);
        void AddLong(long val);
        void AddFloat(float val);
        void AddDouble(double val);
        void AddUtfString(string val);
        void AddIntArray(int[] val);
        void AddLongArray(long[] val);
        void AddUtfStringArray(string[] val);
        void AddSFSObject(ISFSObject val);
        void AddSFSArray(ISFSArray val);
    }

    public class SFSArray : ISFSArray
    {
        internal readonly List<object> Items = new List<object>();

        public static SFSArray NewInstance() => new SFSArray();

        public static SFSArray NewFromJsonData(string json)
        {
            return SFSConvert.Array(SFSJson.Value(SFSJson.Parse(json))) as SFSArray ?? throw new ArgumentException("JSON is not an array", nameof(json));
        }

        public int Size() => Items.Count;
        public bool IsNull(int index) => Items[index] == null;
        public object GetElementAt(int index) => Items[index];
        public bool Contains(object obj) => Items.Contains(obj);
        public void RemoveElementAt(int index) => Items.RemoveAt(index);
        public string ToJson() => SFSJson.Write(this);
        public override string ToString() => ToJson();

        public bool GetBool(int index) => SFSConvert.Bool(Items[index]);
        public byte GetByte(int index) => SFSConvert.Byte(Items[index]);
        public short GetShort(int index) => SFSConvert.Short(Items[index]);
        public int GetInt(int index) => SFSConvert.Int(Items[index]);
        public long GetLong(int index) => SFSConvert.Long(Items[index]);
        public float GetFloat(int index) => SFSConvert.Float(Items[index]);
        public double GetDouble(int index) => SFSConvert.Double(Items[index]);
        public string GetUtfString(int index) => SFSConvert.String(Items[index]);
        public int[] GetIntArray(int index) => SFSConvert.Arr(Items[index], SFSConvert.Int);
        public long[] GetLongArray(int index) => SFSConvert.Arr(Items[index], SFSConvert.Long);
        public string[] GetUtfStringArray(int index) => SFSConvert.Arr(Items[index], SFSConvert.String);
        public ISFSObject GetSFSObject(int index) => (ISFSObject)Items[index];
        public ISFSArray GetSFSArray(int index) => SFSConvert.Array(Items[index]);

        public void AddNull() => Items.Add(null);
        public void AddBool(bool val) => Items.Add(val);
        public void AddByte(byte val) => Items.Add(val);
        public void AddShort(short val) => Items.Add(val);
        public void AddInt(int val) => Items.Add(val);
        public void AddLong(long val) => Items.Add(val);
        public void AddFloat(float val) => Items.Add(val);
        public void AddDouble(double val) => Items.Add(val);
        public void AddUtfString(string val) => Items.Add(val);
        public void AddIntArray(int[] val) => Items.Add(val);
        public void AddLongArray(long[] val) => Items.Add(val);
        public void AddUtfStringArray(string[] val) => Items.Add(val);
        public void AddSFSObject(ISFSObject val) => Items.Add(val);
        public void AddSFSArray(ISFSArray val) => Items.Add(val);
    }

    /// <summary>Lenient reads: JSON does not say a number's width, so any stored number converts.</summary>
    internal static class SFSConvert
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static bool Bool(object v) => v != null && Convert.ToBoolean(v, Inv);
        /// <summary>
        /// Keeps the low 8 bits of any whole number: a stored int 300 reads as 44, and -1 reads as
        /// 255.
        /// </summary>
        public static byte Byte(object v) => v == null ? (byte)0 : unchecked((byte)Convert.ToInt64(v, Inv));
        public static short Short(object v) => v == null ? (short)0 : Convert.ToInt16(v, Inv);
        public static int Int(object v) => v == null ? 0 : Convert.ToInt32(v, Inv);
        public static long Long(object v) => v == null ? 0L : Convert.ToInt64(v, Inv);
        public static float Float(object v) => v == null ? 0f : Convert.ToSingle(v, Inv);
        public static double Double(object v) => v == null ? 0d : Convert.ToDouble(v, Inv);
        public static string String(object v) => v == null ? null : v as string ?? Convert.ToString(v, Inv);

        public static T[] Arr<T>(object v, Func<object, T> convert)
        {
            if (v == null || v is T[])
            {
                // A stored array of the requested type is returned itself, not copied. Any other
                // list is converted item by item, so a stored int[] {1, 2} read as long[] gives a
                // new long[] {1, 2}.
                return (T[])v;
            }
            // A value that is not a list, such as a stored int, throws InvalidCastException here.
            IList list = v is SFSArray sa ? sa.Items : v as IList ?? throw new InvalidCastException("not an array: " + v);
            T[] result = new T[list.Count];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = convert(list[i]);
            }
            return result;
        }

        public static ISFSArray Array(object v)
        {
            if (v == null || v is ISFSArray)
            {
                return (ISFSArray)v;
            }
            SFSArray a = new SFSArray();
            a.Items.AddRange(((IEnumerable)v).Cast<object>());
            return a;
        }
    }

    internal static class SFSJson
    {
        public static JsonElement Parse(string json)
        {
            using (JsonDocument doc = JsonDocument.Parse(string.IsNullOrWhiteSpace(json) ? "{}" : json))
            {
                return doc.RootElement.Clone();
            }
        }

        public static object Value(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    SFSObject o = new SFSObject();
                    foreach (JsonProperty p in e.EnumerateObject())
                    {
                        o.Set(p.Name, Value(p.Value));
                    }
                    return o;
                case JsonValueKind.Array:
                    return ArrayValue(e);
                case JsonValueKind.String:
                    return e.GetString();
                case JsonValueKind.Number:
                    // Only an integer literal counts as whole here, so 3.0 in the JSON becomes a
                    // double, not an int.
                    return e.TryGetInt32(out int i) ? i : e.TryGetInt64(out long l) ? l : (object)e.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }

        private static object ArrayValue(JsonElement e)
        {
            List<object> items = e.EnumerateArray().Select(Value).ToList();
            if (items.Count > 0)
            {
                if (items.All(x => x is int))
                {
                    return items.Select(x => (int)x).ToArray();
                }
                if (items.All(x => x is int || x is long))
                {
                    return items.Select(x => Convert.ToInt64(x)).ToArray();
                }
                if (items.All(x => x is int || x is long || x is double))
                {
                    return items.Select(x => Convert.ToDouble(x)).ToArray();
                }
                if (items.All(x => x is string))
                {
                    return items.Cast<string>().ToArray();
                }
                if (items.All(x => x is bool))
                {
                    return items.Cast<bool>().ToArray();
                }
            }
            SFSArray a = new SFSArray();
            a.Items.AddRange(items);
            return a;
        }

        public static string Write(object value)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (Utf8JsonWriter w = new Utf8JsonWriter(ms, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                {
                    Write(w, value);
                }
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        private static void Write(Utf8JsonWriter w, object v)
        {
            switch (v)
            {
                case null:
                    w.WriteNullValue();
                    break;
                case bool b:
                    w.WriteBooleanValue(b);
                    break;
                case string s:
                    w.WriteStringValue(s);
                    break;
                case byte or short or int or long:
                    w.WriteNumberValue(Convert.ToInt64(v));
                    break;
                case float f:
                    w.WriteNumberValue(f);
                    break;
                case double d:
                    w.WriteNumberValue(d);
                    break;
                case SFSObject o:
                    w.WriteStartObject();
                    foreach (KeyValuePair<string, object> kv in o.Entries)
                    {
                        w.WritePropertyName(kv.Key);
                        Write(w, kv.Value);
                    }
                    w.WriteEndObject();
                    break;
                case SFSArray a:
                    Write(w, a.Items);
                    break;
                case IEnumerable list:
                    w.WriteStartArray();
                    foreach (object x in list)
                    {
                        Write(w, x);
                    }
                    w.WriteEndArray();
                    break;
                default:
                    w.WriteStringValue(Convert.ToString(v, CultureInfo.InvariantCulture));
                    break;
            }
        }
    }
}

namespace Sfs2X.Entities
{
    public interface User
    {
        int Id { get; }
        string Name { get; }
    }

    public interface Room
    {
        int Id { get; }
        string Name { get; set; }
        bool IsJoined { get; set; }
    }

    public interface Buddy
    {
        int Id { get; }
        string Name { get; }
        string NickName { get; }
        bool IsOnline { get; }
        BuddyVariable GetVariable(string varName);
    }

    public class SFSUser : User
    {
        public SFSUser(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public int Id { get; }
        public string Name { get; }
        public override string ToString() => Name + "#" + Id;
    }

    public class SFSRoom : Room
    {
        public SFSRoom(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public int Id { get; }
        public string Name { get; set; }
        public bool IsJoined { get; set; }
        public override string ToString() => Name + "#" + Id;
    }

    public class SFSBuddy : Buddy
    {
        public SFSBuddy(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public int Id { get; }
        public string Name { get; }
        public bool IsOnline { get; set; }
        public string NickName => GetVariable(ReservedBuddyVariables.BV_NICKNAME)?.GetStringValue();
        public List<BuddyVariable> Variables { get; } = new List<BuddyVariable>();
        public BuddyVariable GetVariable(string varName) => Variables.Find(v => v.Name == varName);

        /// <summary>Replaces the variable of the same name; a null value removes it.</summary>
        public void SetVariable(BuddyVariable variable)
        {
            Variables.RemoveAll(v => v.Name == variable.Name);
            if (!variable.IsNull())
            {
                Variables.Add(variable);
            }
        }

        public override string ToString() => Name + (IsOnline ? " (online)" : " (offline)");
    }
}

namespace Sfs2X.Entities.Variables
{
    public interface Variable
    {
        string Name { get; }
        object Value { get; }
        bool IsNull();
        bool GetBoolValue();
        int GetIntValue();
        double GetDoubleValue();
        string GetStringValue();
    }

    public interface BuddyVariable : Variable
    {
        bool IsOffline { get; }
    }

    public interface RoomVariable : Variable
    {
    }

    public abstract class BaseVariable : Variable
    {
        protected BaseVariable(string name, object val)
        {
            Name = name;
            Value = val;
        }

        public string Name { get; }
        public object Value { get; }
        public bool IsNull() => Value == null;
        public bool GetBoolValue() => SFSConvert.Bool(Value);
        /// <summary>
        /// Converts here, so a variable holding the string "500", as buddy variables read from JSON
        /// do, gives GetIntValue 500. SmartFoxServer's client casts the stored value and throws for
        /// a string.
        /// </summary>
        public int GetIntValue() => SFSConvert.Int(Value);
        public double GetDoubleValue() => SFSConvert.Double(Value);
        public string GetStringValue() => SFSConvert.String(Value);
        public override string ToString() => Name + "=" + BaseRequest.Show(Value);
    }

    public class SFSBuddyVariable : BaseVariable, BuddyVariable
    {
        public static readonly string OFFLINE_PREFIX = "$";

        public SFSBuddyVariable(string name, object val) : base(name, val)
        {
        }

        public bool IsOffline => Name.StartsWith(OFFLINE_PREFIX, StringComparison.Ordinal);
    }

    public class SFSRoomVariable : BaseVariable, RoomVariable
    {
        public SFSRoomVariable(string name, object val) : base(name, val)
        {
        }
    }

    public class ReservedBuddyVariables
    {
        public static readonly string BV_NICKNAME = "$__BV_NICKNAME__";
    }

    public class ReservedRoomVariables
    {
        public static readonly string RV_GAME_STARTED = "$GS";
    }
}

namespace Sfs2X.Entities.Invitation
{
    public interface Invitation
    {
        int Id { get; }
        User Inviter { get; }
        User Invitee { get; }
        int SecondsForAnswer { get; }
        ISFSObject Params { get; }
    }

    public class SFSInvitation : Invitation
    {
        public SFSInvitation(User inviter, User invitee, int secondsForAnswer, ISFSObject parameters)
        {
            Inviter = inviter;
            Invitee = invitee;
            SecondsForAnswer = secondsForAnswer;
            Params = parameters;
        }

        public int Id { get; set; }
        public User Inviter { get; }
        public User Invitee { get; }
        public int SecondsForAnswer { get; }
        public ISFSObject Params { get; }
        public override string ToString() => "#" + Id + " from " + BaseRequest.Show(Inviter) + " " + BaseRequest.Show(Params);
    }

    public enum InvitationReply
    {
        ACCEPT,
        REFUSE,
        EXPIRED
    }
}

namespace Sfs2X.Entities.Managers
{
    public interface IBuddyManager
    {
        bool Inited { get; }
        List<Buddy> BuddyList { get; }
        BuddyVariable GetMyVariable(string varName);
    }

    public class SFSBuddyManager : IBuddyManager
    {
        public bool Inited { get; set; }
        public List<Buddy> BuddyList { get; set; } = new List<Buddy>();
        public List<BuddyVariable> MyVariables { get; set; } = new List<BuddyVariable>();
        public BuddyVariable GetMyVariable(string varName) => MyVariables.Find(v => v.Name == varName);
        public Buddy GetBuddyByName(string name) => BuddyList.Find(b => b.Name == name);

        public void SetMyVariable(BuddyVariable variable)
        {
            MyVariables.RemoveAll(v => v.Name == variable.Name);
            if (!variable.IsNull())
            {
                MyVariables.Add(variable);
            }
        }

        public void Clear()
        {
            Inited = false;
            BuddyList = new List<Buddy>();
            MyVariables = new List<BuddyVariable>();
        }
    }
}

namespace Sfs2X.Entities.Match
{
    public interface IMatcher
    {
        string Symbol { get; }
    }

    public class BoolMatch : IMatcher
    {
        public static readonly BoolMatch EQUALS = new BoolMatch("==");

        private BoolMatch(string symbol) => Symbol = symbol;

        public string Symbol { get; }
        public override string ToString() => Symbol;
    }

    public class NumberMatch : IMatcher
    {
        public static readonly NumberMatch GREATER_THAN = new NumberMatch(">");
        public static readonly NumberMatch LESS_THAN = new NumberMatch("<");

        private NumberMatch(string symbol) => Symbol = symbol;

        public string Symbol { get; }
        public override string ToString() => Symbol;
    }

    public class StringMatch : IMatcher
    {
        public static readonly StringMatch EQUALS = new StringMatch("==");
        public static readonly StringMatch NOT_EQUALS = new StringMatch("!=");

        private StringMatch(string symbol) => Symbol = symbol;

        public string Symbol { get; }
        public override string ToString() => Symbol;
    }

    /// <summary>One condition of a match expression; Logic is "AND"/"OR" (null for the first).</summary>
    public sealed record MatchTerm(string Logic, string VarName, IMatcher Condition, object Value)
    {
        public override string ToString()
        {
            string value = Value is string s ? "'" + s + "'" : BaseRequest.Show(Value);
            return (Logic == null ? "" : Logic + " ") + VarName + " " + Condition + " " + value;
        }
    }

    /// <summary>All nodes of a chain share one term list, so And/Or return the same expression.</summary>
    public class MatchExpression
    {
        public MatchExpression(string varName, IMatcher condition, object value)
        {
            Terms.Add(new MatchTerm(null, varName, condition, value));
        }

        public List<MatchTerm> Terms { get; } = new List<MatchTerm>();

        public MatchExpression And(string varName, IMatcher condition, object value) => Add("AND", varName, condition, value);
        public MatchExpression Or(string varName, IMatcher condition, object value) => Add("OR", varName, condition, value);
        public override string ToString() => "(" + string.Join(" ", Terms) + ")";

        private MatchExpression Add(string logic, string varName, IMatcher condition, object value)
        {
            Terms.Add(new MatchTerm(logic, varName, condition, value));
            return this;
        }
    }

    public class RoomProperties
    {
        public static readonly string NAME = "${name}";
        public static readonly string IS_PRIVATE = "${isPrivate}";
    }

    public class UserProperties
    {
        public static readonly string NAME = "${name}";
    }
}

namespace Sfs2X.Requests
{
    public interface IRequest
    {
    }

    public abstract class BaseRequest : IRequest
    {
        /// <summary>"RequestName key=value ..."; null values are left out.</summary>
        protected string Describe(params object[] keysAndValues)
        {
            StringBuilder sb = new StringBuilder(GetType().Name);
            for (int i = 0; i + 1 < keysAndValues.Length; i += 2)
            {
                if (keysAndValues[i + 1] != null)
                {
                    sb.Append(' ').Append(keysAndValues[i]).Append('=').Append(Show(keysAndValues[i + 1]));
                }
            }
            return sb.ToString();
        }

        public override string ToString() => Describe();

        public static string Show(object v)
        {
            switch (v)
            {
                case null:
                    return "null";
                case string s:
                    return s;
                case bool b:
                    return b ? "true" : "false";
                case ISFSObject o:
                    return o.ToJson();
                case ISFSArray a:
                    return a.ToJson();
                case IEnumerable list:
                    return "[" + string.Join(", ", list.Cast<object>().Select(Show)) + "]";
                case IFormattable f:
                    return f.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return v.ToString();
            }
        }
    }

    public class ExtensionRequest : BaseRequest
    {
        public ExtensionRequest(string extCmd, ISFSObject parameters) : this(extCmd, parameters, null)
        {
        }

        public ExtensionRequest(string extCmd, ISFSObject parameters, Room room)
        {
            Command = extCmd;
            Params = parameters;
            Room = room;
        }

        public string Command { get; }
        public ISFSObject Params { get; }
        public Room Room { get; }
        public override string ToString() => Describe("cmd", Command, "params", Params, "room", Room);
    }

    public class LoginRequest : BaseRequest
    {
        public LoginRequest(string userName, string password, string zoneName, ISFSObject parameters)
        {
            UserName = userName;
            Password = password;
            ZoneName = zoneName;
            Params = parameters;
        }

        public string UserName { get; }
        public string Password { get; }
        public string ZoneName { get; }
        public ISFSObject Params { get; }
        public override string ToString() => Describe("user", UserName, "password", Password, "zone", ZoneName, "params", Params);
    }

    public class JoinRoomRequest : BaseRequest
    {
        public JoinRoomRequest(object id, string pass) : this(id, pass, null)
        {
        }

        public JoinRoomRequest(object id, string pass, int? roomIdToLeave)
        {
            Id = id;
            Password = pass;
            RoomIdToLeave = roomIdToLeave;
        }

        public object Id { get; }
        public string Password { get; }
        public int? RoomIdToLeave { get; }
        public override string ToString() => Describe("id", Id, "password", Password, "leave", RoomIdToLeave);
    }

    public class LeaveRoomRequest : BaseRequest
    {
        public LeaveRoomRequest()
        {
        }
    }

    public class CreateRoomRequest : BaseRequest
    {
        public CreateRoomRequest(RoomSettings settings, bool autoJoin)
        {
            Settings = settings;
            AutoJoin = autoJoin;
        }

        public RoomSettings Settings { get; }
        public bool AutoJoin { get; }
        public override string ToString() => Describe("settings", Settings, "autoJoin", AutoJoin);
    }

    public class FindRoomsRequest : BaseRequest
    {
        public FindRoomsRequest(MatchExpression expr, string groupId)
        {
            Expression = expr;
            GroupId = groupId;
        }

        public MatchExpression Expression { get; }
        public string GroupId { get; }
        public override string ToString() => Describe("expr", Expression, "group", GroupId);
    }

    public class FindUsersRequest : BaseRequest
    {
        public FindUsersRequest(MatchExpression expr, Room target, int limit)
        {
            Expression = expr;
            Target = target;
            Limit = limit;
        }

        public MatchExpression Expression { get; }
        public Room Target { get; }
        public int Limit { get; }
        public override string ToString() => Describe("expr", Expression, "target", Target, "limit", Limit);
    }

    public class PrivateMessageRequest : BaseRequest
    {
        public PrivateMessageRequest(string message, int recipientId, ISFSObject parameters)
        {
            Message = message;
            RecipientId = recipientId;
            Params = parameters;
        }

        public string Message { get; }
        public int RecipientId { get; }
        public ISFSObject Params { get; }
        public override string ToString() => Describe("message", Message, "recipient", RecipientId, "params", Params);
    }

    public class RoomExtension
    {
        public RoomExtension(string id, string className)
        {
            Id = id;
            ClassName = className;
        }

        public string Id { get; }
        public string ClassName { get; }
        public override string ToString() => Id + "/" + ClassName;
    }

    public class RoomSettings
    {
        public RoomSettings(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
        public string Password { get; set; } = "";
        public string GroupId { get; set; } = "default";
        public bool IsGame { get; set; }
        public short MaxUsers { get; set; } = 10;
        public short MaxSpectators { get; set; }
        public List<RoomVariable> Variables { get; set; } = new List<RoomVariable>();
        public RoomExtension Extension { get; set; }

        public override string ToString()
        {
            return "{name=" + Name + " group=" + GroupId + " password=" + Password + " isGame=" + BaseRequest.Show(IsGame)
                + " maxUsers=" + MaxUsers + " maxSpectators=" + MaxSpectators + " variables=" + BaseRequest.Show(Variables)
                + " extension=" + BaseRequest.Show(Extension) + More() + "}";
        }

        protected virtual string More() => "";
    }
}

namespace Sfs2X.Requests.Buddylist
{
    public class InitBuddyListRequest : BaseRequest
    {
        public InitBuddyListRequest()
        {
        }
    }

    public class SetBuddyVariablesRequest : BaseRequest
    {
        public SetBuddyVariablesRequest(List<BuddyVariable> buddyVariables)
        {
            BuddyVariables = buddyVariables;
        }

        public List<BuddyVariable> BuddyVariables { get; }
        public override string ToString() => Describe("variables", BuddyVariables);
    }
}

namespace Sfs2X.Requests.Game
{
    public class SFSGameSettings : RoomSettings
    {
        public SFSGameSettings(string name) : base(name)
        {
            IsGame = true;
        }

        public bool IsPublic { get; set; } = true;
        public bool NotifyGameStarted { get; set; }
        public int MinPlayersToStartGame { get; set; } = 2;

        protected override string More()
        {
            return " isPublic=" + BaseRequest.Show(IsPublic) + " notifyGameStarted=" + BaseRequest.Show(NotifyGameStarted)
                + " minPlayers=" + MinPlayersToStartGame;
        }
    }

    public class CreateSFSGameRequest : BaseRequest
    {
        public CreateSFSGameRequest(SFSGameSettings settings)
        {
            Settings = settings;
        }

        public SFSGameSettings Settings { get; }
        public override string ToString() => Describe("settings", Settings);
    }

    public class InvitationReplyRequest : BaseRequest
    {
        public InvitationReplyRequest(Invitation invitation, InvitationReply invitationReply)
        {
            Invitation = invitation;
            Reply = invitationReply;
        }

        public Invitation Invitation { get; }
        public InvitationReply Reply { get; }
        public override string ToString() => Describe("invitation", Invitation?.Id, "reply", Reply);
    }

    public class InviteUsersRequest : BaseRequest
    {
        public InviteUsersRequest(List<object> invitedUsers, int secondsForAnswer, ISFSObject parameters)
        {
            InvitedUsers = invitedUsers;
            SecondsForAnswer = secondsForAnswer;
            Params = parameters;
        }

        public List<object> InvitedUsers { get; }
        public int SecondsForAnswer { get; }
        public ISFSObject Params { get; }
        public override string ToString() => Describe("users", InvitedUsers, "seconds", SecondsForAnswer, "params", Params);
    }

    public class QuickJoinGameRequest : BaseRequest
    {
        public QuickJoinGameRequest(MatchExpression matchExpression, List<string> whereToSearch, Room roomToLeave)
        {
            Expression = matchExpression;
            WhereToSearch = whereToSearch;
            RoomToLeave = roomToLeave;
        }

        public MatchExpression Expression { get; }
        public List<string> WhereToSearch { get; }
        public Room RoomToLeave { get; }
        public override string ToString() => Describe("expr", Expression, "where", WhereToSearch, "leave", RoomToLeave);
    }
}

namespace Sfs2X.Util
{
    public class ConfigData
    {
        public string Host = "127.0.0.1";
        public int Port = 9933;
        public string Zone;
        public bool UseBlueBox;
        public int HttpPort = 8080;
    }
}

namespace Sfs2X.Logging
{
    /// <summary>Imported by the game but unused; here so the namespace exists.</summary>
    public enum LogLevel
    {
        DEBUG,
        INFO,
        WARN,
        ERROR
    }
}
