/*
 * Simulates a turn order in which people sorted by speed act from the end of the array, and each
 * actor then rolls to move back in ahead of slower people. RunSim copies the inspector list and
 * sorts it ascending, then repeats RunTurn. It logs the acting names per round and each person's
 * turn count and average gap.
 */
using UnityEngine;
using Core;
using System;


using Random=UnityEngine.Random;


namespace Core
{
	public class SpeedSim2 : MonoBehaviour
	{
		[Serializable]
		public class SimPerson : IComparable
		{
			[HideInInspector]
			public string name = string.Empty;
			public float speed = 0f;
			[System.NonSerialized]
			public string skips = string.Empty;
			[System.NonSerialized]
			public float turns = 0f;

			public int CompareTo(object obj) {
				SimPerson o = obj as SimPerson;
				
				if(o.speed.Approximately(speed))
				{
					// Equal speeds get a random sign, so tied people can sort differently from run
					// to run.
					return Random.Range(0, 2) == 0 ? 1 : -1;
				}
				else
				{
					return speed.CompareTo(o.speed);	
				}
			}

			public void Log()
			{
				Debug.Log("      " + name + " " + speed + " skipped: " + skips);
				skips = string.Empty;
			}
		}

		string result;

		public int turns = 1;

		public float maxSkipChance = 0.25f;
		public float minSkipChance = 0.025f;

		public SimPerson[] people = new SimPerson[0];

		private SimPerson[] sim = new SimPerson[0];
		private int round = 1;


		public void RunSim()
		{
			round = 1;

			sim = new SimPerson[people.Length];

			for(int i = 0; i < people.Length; i++)
			{
				sim[i] = new SimPerson();
				sim[i].name = people[i].name;
				sim[i].speed = people[i].speed;
			}

			Array.Sort(sim);

			result = "RESULT\n";

			for(int i = 0; i < turns; i++)
			{
				if (i % people.Length == 0)
				{
					Debug.LogError("ROUND " + round);
					result += "\n   ROUND " + round + ": ";
					round++;
				}
				
				Debug.LogWarning("   TURN " + (i+1));
				result += sim[sim.Length-1].name + " ";

				RunTurn();

			}

			Debug.Log(result);

			Debug.Log("total turns "+ turns);


			Array.Sort(sim);

			for(int i = 0; i < people.Length; i++)
			{
				Debug.Log(sim[i].name + " average wait " + (turns / sim[i].turns) + " turns taken " + sim[i].turns);
			}
		}

		private float SkipChance(SimPerson skipper, SimPerson skippie, int skipCount)
		{
			// Faster skippers get a higher chance, divided by the roll count, e.g. with the
			// default limits and a speed gap of 0.5 the first roll wins below 0.1375 and the
			// second below 0.06875.
			return Mathf.Lerp(minSkipChance, maxSkipChance, Mathf.Clamp01(skipper.speed - skippie.speed)) / skipCount;
		}

		private void RunTurn()
		{
			Log();
			SimPerson person = sim[sim.Length-1];
			person.turns++;

			// Starting from the slowest at index 0, each won roll lets the actor pass that person.
			// The first lost roll inserts the actor at that index and shifts the rest up one, e.g.
			// [A,B,C,P] losing at 1 becomes [A,P,B,C]. An actor that reaches its own index stays
			// last and acts again.
			for(int i = 0; i < sim.Length; i++)
			{
				float rand = Random.Range(0f, 1f);
				person.skips = person.skips + " roll " + rand;
				if(rand < SkipChance(person, sim[i], i + 1))
				{
					person.skips = person.skips + " win " + sim[i].name;
					continue;
				}
				else
				{
					SimPerson msp = person;
					for(int j = i; j < sim.Length; j++)
					{
						SimPerson tsp = sim[j];
						sim[j] = msp;
						msp = tsp;
					}


					break;
				}
			}
		}

		private void Log()
		{
			for(int i = people.Length-1; i >= 0; i--)
			{
				sim[i].Log();
			}
		}

	}
}
