/*
 * Returns the tooltip row with the given id, or null for an empty id, unloaded data or an unknown
 * id, instead of throwing.
 */
using System;

[Serializable]
public class GSContextualTooltip : GSStaticData<GSContextualTooltip>
{
	public string tooltipID = string.Empty;

	public static GSContextualTooltip GetContextualTooltipByID( string id )
	{
		if( string.IsNullOrEmpty(id ) )
			return null;

		if( data == null )
			return null;

		if( data.ContainsKey( id ) == false )
			return null;

		return data[ id ];
	}
};
