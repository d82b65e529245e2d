using System;

/// <summary>
/// A row of a static data table (see GSStaticData&lt;T&gt;): its id, and the hooks that a table runs on
/// its rows when it is filled, refilled or reset.
/// </summary>
[Serializable]
public abstract class GSStaticData
{
	public string id;

	/// <summary>
	/// Derives fields from the row's source fields; runs on each row as its table is filled.
	/// </summary>
	public virtual void PostEditorFill()
	{
	}

	/// <summary>
	/// Checks a whole table once the data tools have filled it. The game does not run it.
	/// </summary>
	public virtual void PostEditorFillComplete()
	{
	}

	/// <summary>
	/// Runs on each row once its table is in place, so a row may read its own table.
	/// </summary>
	public virtual void PostRuntimeFill()
	{
	}

	/// <summary>
	/// Drops what a table class built from its rows; runs on the rows of a table that is refilled
	/// or reset.
	/// </summary>
	public virtual void ClearStaticCache()
	{
		OnClearStaticCache();
	}

	protected virtual void OnClearStaticCache()
	{
	}
}
