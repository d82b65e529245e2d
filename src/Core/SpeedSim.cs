/*
 * Simulates a turn order in which the person with the highest priority (speed plus time waited)
 * acts each turn. RunSim copies the inspector list into a private working array and sorts it
 * ascending, so the next actor sits at the last index. It then repeats RunTurn, which resets the
 * actor's wait, ages everyone and re-sorts. At the end it prints the acting names per round and
 * each person's turn count and average gap.
 */
using System;
using UnityEngine;
using Core;
using Random=UnityEngine.Random;


namespace Core
{
	public class SpeedSim : MonoBehaviour
	{
		[Serializable]
		public class SimPerson : IComparable
		{
			[HideInInspector]
			public string name = string.Empty;
			public float speed = 0f;
			public float seedValue = 0;
			public int tieBreaker = 0;
			[HideInInspector]
			public float	count = 0;
			[System.NonSerialized]
			public float turnsSinceLastTurn = 0f;
			[System.NonSerialized]
			public float turns = 0f;

			/// <summary>
			/// Wait is divided by the number of people, e.g. speed 2 after waiting 3 turns among 4
			/// people gives 2 + 3/4 = 2.75.
			/// </summary>
			public float turnPrio
			{
				get
				{
					return speed + turnsSinceLastTurn / count;
				}
			}

			/// <summary>
			/// Orders ascending by priority, then speed, then tieBreaker, so Array.Sort puts the
			/// next actor last.
			/// </summary>
			public int CompareTo(object obj) {
				SimPerson o = obj as SimPerson;
				
				if(o.turnPrio.Approximately(turnPrio))
				{
					if(o.speed.Approximately(speed))
					{
						return tieBreaker.CompareTo(o.tieBreaker);
					}
					else
					{
						return speed.CompareTo(o.speed);	
					}
				}
				else
				{
					return turnPrio.CompareTo(o.turnPrio);
				}
			}

			public void Log()
			{
				Debug.Log("      " + name + " " + speed + " + (" + turnsSinceLastTurn + " / " + count + ") = " + turnPrio);
			}
		}

		public int turns = 1;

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
				sim[i].seedValue = people[i].seedValue;
				sim[i].tieBreaker = people[i].tieBreaker;
				sim[i].count = people.Length;
			}

			Array.Sort(sim);

			// Every entry except the one sorted last starts with its seed as wait; the last one
			// takes the first turn.
			for(int i = 0; i < sim.Length-1; i++)
			{
				sim[i].turnsSinceLastTurn = sim[i].seedValue;
			}

			string proof = "RESULT\n";

			for(int i = 0; i < turns; i++)
			{
				if (i % people.Length == 0)
				{
					Debug.LogError("ROUND " + round);
					proof += "\n   ROUND " + round + ": ";
					round++;
				}
				
				Debug.LogWarning("   TURN " + (i+1));
				proof += sim[sim.Length-1].name + " ";

				RunTurn();

			}

			Debug.Log(proof);

			Debug.Log("total turns "+ turns);

			// With waits zeroed, the final sort orders people by speed and then tieBreaker.
			for(int i = 0; i < people.Length; i++)
			{
				sim[i].turnsSinceLastTurn = 0;
			}

			Array.Sort(sim);

			for(int i = 0; i < people.Length; i++)
			{
				Debug.Log(sim[i].name + " average wait " + (turns / sim[i].turns) + " turns taken " + sim[i].turns);
			}
		}


		private void RunTurn()
		{
			Log();
		
			// The actor's wait is zeroed before everyone is aged, so it ends the turn at 1.
			sim[sim.Length-1].turnsSinceLastTurn = 0f;
			sim[sim.Length-1].turns++;
			
			for(int i = 0; i < people.Length; i++)
			{
				sim[i].turnsSinceLastTurn++;
			}

			Array.Sort(sim);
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
