/*
 * Lowercases input text and checks it against a fixed list of banned substrings, either masking
 * each match or reporting whether any match exists.
 */
using System.Collections.Generic;
using UnityEngine;


// return a string (fuck) that contains bad words with the related bad words stars (****)


public class BadwordsFilter {

	/// <summary>
	/// Entries are matched as plain substrings of the lowercased text, so they also hit inside
	/// longer words.
	/// </summary>
	private static List<string> bwords = new List<string>(new string[]
		{
			"assbandit",
			"anal",
			"anus",
			"ballsack",
			"bastard",
			"bitch",
			"biatch",
			"blowjob",
			"blow job",
			"boner",
			"buttplug",
			"clitoris",
			"cock",
			"cunt",
			"damn",
			"dick",
			"dildo",
			"dyke",
			"fag",
			"fack",
			"feck",
			"fellate",
			"fellatio",

			"f uck",
			"fu ck",
			"fuc k",
			"fuck",
			"f u c k",

			"fudgepacker",
			"fudge packer",
			"Goddamn",
			"God damn",

			"homo",
			"jizz",
			"labia",
			"lmfao",
			"muff",
			"nigger",
			"nigga",
			"nigguh",
			"n igger",
			"nagger",
			"penis",
			"piss",
			"prick",
			"pube",
			"pussy",
			"queer",
			"scrotum",

			"sex",
			"shit",
			"s hit",
			"sh1t",
			"slut",
			"smegma",
			"spunk",
			"terd",
			"turd",
			"twat",
			"vagina",
			"wank",
			"whore",
			"rapist",
			"jism",
			"hitler"
		});



	public static string CensorBadWords(string s) {


		// The result comes back fully lowercased, not just the masked parts; a null string throws
		// here.
		s = s.ToLower();

		foreach(string b in bwords)
		{
			if(s.Contains(b))
			{
				// Every occurrence becomes exactly three stars whatever its length, e.g.
				// "Cocktail" becomes "***tail".
				s = s.Replace(b, "***");
			}
		}

		return s;

	}


	public static bool ContainsBadWords(string s)
	{
		// Stops at the first entry found, with the same substring rules as CensorBadWords.
		s = s.ToLower();

		foreach(string b in bwords)
		{
			if(s.Contains(b))
			{
				return true;
			}
		}

		return false;
	}

}
