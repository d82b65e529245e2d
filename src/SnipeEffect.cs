/*
 * Direct damage effect whose base damage is amount for hp and 0 for any other stat.
 */
using UnityEngine;


public class SnipeEffect : Effect
{  	
	public SnipeEffect()
		: base()
	{
	}

    protected override float baseDamage
    {
        get
        {
            if (statAffected == StatType.hp)
                return amount;
            return 0;
        }
    }
}
