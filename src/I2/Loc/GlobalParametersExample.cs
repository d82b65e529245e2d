using UnityEngine;

namespace I2.Loc
{
	// An Example script that translate tags like [i2s_WINNER] or [i2r_NumPlayers] with custom strings
	public class GlobalParametersExample : RegisterGlobalParameters
	{
		public override string GetParameterValue( string ParamName )		// the name of the parameter, excluding the [brackets], ex: 'WINNER'
		{
			// Names match exactly, including the space in "NUM PLAYERS"; any other name returns
			// null.
			if (ParamName == "WINNER")
				return "Morgan";
			if (ParamName == "NUM PLAYERS")
				return 5.ToString();
			return null;
		}
	}
}
