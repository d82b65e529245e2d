public partial class GSReadoutEvent {
	/// <summary>
	/// Row contracts for readout event data; members mirror the fields of GSReadoutEvent.
	/// </summary>
	public interface IReadoutEventList<ReqRow> {
	}
	/// <summary>
	/// Looks up a row by its readoutEventID string. Here ReqRow must be an IReadoutEventRow, while
	/// the base list interface accepts any type.
	/// </summary>
	public interface IReadoutEventList_ByID<ReqRow> : IReadoutEventList<ReqRow> where ReqRow : IReadoutEventRow {
		ReqRow this[string readoutEventID] {get;}
	}
	/// <summary>
	/// Every member has only a getter, so the contract is read-only. Whatever implements it fills
	/// the values.
	/// </summary>
	public interface IReadoutEventRow {
		string readoutEventID {get;}
		string backgroundImage { get; }
		string title { get; }
		string localizedTitle { get; }
        string desc { get; }
        string localizedDesc { get; }
        string buttonImage { get; }
		int category { get; }
		int minPlayerLevel { get; }
		int maxPlayerLevel { get; }
		string rulesTitleText { get; }
		string rulesTooltipHeaderText { get; }
		string rulesTooltipInfoText { get; }
	}
}
