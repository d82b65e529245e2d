/*
 * A serializable record that carries a session id, the app version, an action, an attribute map
 * and a payload map. The action is kept as an enum and exposed as a string through action.
 * TrackingEvent stores its name under the "eventName" attribute and fills the payload from
 * alternating key/value arguments. TrackingUserAttr stores arbitrary user attributes and is valid
 * once it holds at least one.
 */
using System.Collections.Generic;
using System;
using System.Diagnostics.CodeAnalysis;

[Serializable()]
public class TrackingEventData {
    private TrackingEventType m_action;
	
	public string sid;
	public string appversion;

	public Dictionary<string, object> attr = new Dictionary<string, object>();
	public Dictionary<string, object> payload = new Dictionary<string, object>();

    public TrackingEventType GetAction() {
        return m_action;
    }

    public void SetAction(TrackingEventType type) {
        m_action = type;
    }

    // String name corresponds to the TrackingEventType enum and will show in BE
    public string action { get { return m_action.ToString(); } }
}

public class TrackingEventBase {
    /// <summary>
    /// Each event owns a single data record, and the Attr and Payload properties hand out its live
    /// maps, not copies.
    /// </summary>
    public TrackingEventData Data = new TrackingEventData();

    // construct with SetSession and add payload
    protected TrackingEventBase() {}

    public IDictionary<string, object> Attr {
        get { return Data.attr; }
    }
	
    public IDictionary<string, object> Payload {
        get { return Data.payload; }
    }
	
    public TrackingEventData GetData() {
        return Data;
    }

    /// <summary>
    /// Sets the session id and the app version on the shared data record.
    /// </summary>
    public void SetSession(string sid, string clientVersion) {
        Data.sid = sid;
        Data.appversion = clientVersion;
    }
}

public class TrackingEvent : TrackingEventBase {
    /// <summary>
    /// Leaves the action at its enum default and sets no event name.
    /// </summary>
    public TrackingEvent() {}

    public TrackingEvent(string _eventName) {
        Data.SetAction(TrackingEventType.EVENT);

        EventName = _eventName;
    }

    /// <summary>
    /// Example: ("shop", "item", "sword", "count", 3) stores item=sword and count=3. A trailing
    /// unpaired value is ignored, a null key is skipped, a null value becomes an empty string and a
    /// repeated key overwrites the earlier one.
    /// </summary>
    public TrackingEvent(string _eventName, params object[] _payload) : this(_eventName) {
        for(int i = 1; i < _payload.Length; i+=2) {
            if(_payload[i-1] == null)
                continue;

            Payload[_payload[i -1].ToString()] = _payload[i] ?? string.Empty;
        }
    }

    public string EventName {
        // Returns null when the name is missing or set to null.
        get { object v; return Data.attr.TryGetValue("eventName", out v) && v != null ? v.ToString() : null; }
        set { Data.attr["eventName"] = value; }
    }
	
    public virtual bool Validate() {
        // Only EVENT actions need a name; events with other actions always pass.
        return Data.GetAction() != TrackingEventType.EVENT || EventName != null;
    }
}

public class TrackingUserAttr : TrackingEvent {
    public TrackingUserAttr() {
        Data.SetAction(TrackingEventType.USER_ATTR);
    }

    public void Set(string _attr, object _val) {
        Data.attr[_attr] = _val;
    }

    public object Get(string _attr) {
        // The dictionary indexer throws KeyNotFoundException for a missing attribute.
        return Data.attr[_attr];
    }

    public override bool Validate() {
        // Valid once at least one attribute has been set; no event name is required.
        return Data.attr.Count > 0;
    }
}
