// The game's client of its server.
//
// Wire form (stubs/GameServer answers it):
//   request  HTTP POST to Settings.serverAddress, Content-Type application/json, body
//              {"msg": "<message name>", "userID": n, "password": "...", "data": {<the call's parameters by name>}}
//            The message name is the method's name after "SendMSG_" (SendMSG_addItem -> "addItem").
//   answer   HTTP 200, the JSON of a ServerObjects.ServerObj_Response: {"success": true, <the fields the
//            callers read>}, or for a refused message {"success": false, "errorCode": n, "error": "..."}.
//   login    "newUser" (userID 0) or "login"; the answer adds "userID", "password" and "user", the
//            player's state by LocalUser's field names (ID, username, level, exp, items, currency, keys,
//            units: unitID -> unitDataObj, pets, stats, ...), and may carry the ServerObj_Response fields
//            of the session (currentTime, eventData, raidEventData, dailyRewardJson...).
//   failure  the callback gets success false: no answer (refused, no address) -> errorCode -1
//            (ERROR_NO_ANSWER), an HTTP error -> its status code, an answer that is not JSON -> -2
//            (ERROR_BAD_ANSWER), a refused message -> the server's errorCode (the stand-in's: 1 unknown
//            message, 2 login failed, 3 not enough currency, 4 unknown id, 5 bad request).
// A successful answer's state changes reach the player (BlitzHelper.currentUser) through the
// managers before the caller's callback runs (ServerManager.Messages.cs); callers only read them.
using System;
using System.Collections;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;

public partial class ServerManager : Singleton<ServerManager>
{
	public const int ERROR_NO_ANSWER = -1;
	public const int ERROR_BAD_ANSWER = -2;

	private int m_UserID;
	private string m_Password;

	// Messages go out one at a time, in the order they were sent: each waits for the answer to the
	// one before (so a message sent without a callback, as pvpSetPVPDefender before pvpStartMatch,
	// reaches the server before the next).
	private int m_NextTicket;
	private int m_ServingTicket;

	/// <summary>
	/// The account this client speaks for (0 before a login).
	/// </summary>
	public int userID
	{
		get { return m_UserID; }
	}

	public string password
	{
		get { return m_Password; }
	}

	/// <summary>
	/// A daily goal's new progress (0..1), as setDailyGoalProgress sends it.
	/// </summary>
	public class GoalProgressObj
	{
		public int id;
		public float progress;

		public GoalProgressObj(int id, float progress)
		{
			this.id = id;
			this.progress = progress;
		}
	}

	/// <summary>
	/// Logs in the account (userID and password), or makes a new one when userID is 0. On success
	/// BlitzHelper.currentUser is the player the answer describes and userID/password name the account.
	/// done gets success and, on failure, the errorCode.
	/// </summary>
	public void Login(int userID, string password, Action<bool, int> done)
	{
		m_UserID = userID;
		m_Password = userID == 0 ? null : password;
		Post(userID == 0 ? "newUser" : "login", null, (answer, text) =>
		{
			bool success = (bool?)answer["success"] == true && answer["user"] is JObject;
			if (success)
			{
				m_UserID = (int)answer["userID"];
				m_Password = (string)answer["password"];
				BlitzHelper.currentUser = LocalUser.FromServer((JObject)answer["user"]);
				OnLoggedIn(answer);
			}
			if (done != null)
			{
				done(success, success ? 0 : ((int?)answer["errorCode"] ?? ERROR_BAD_ANSWER));
			}
		});
	}

	/// <summary>
	/// The session's other data in the login answer, handed to the managers that keep it.
	/// </summary>
	partial void OnLoggedIn(JObject answer);

	/// <summary>
	/// Forgets the account and drops the answers still on their way (StartSceneManager.RestartGame).
	/// </summary>
	public void ClearData()
	{
		StopAllCoroutines();
		m_NextTicket = 0;
		m_ServingTicket = 0;
		m_UserID = 0;
		m_Password = null;
	}

	public override void Reset()
	{
		ClearData();
		base.Reset();
	}

	/// <summary>
	/// Posts one message in a coroutine and hands the answer (a JSON object; a failure is written as
	/// {"success": false, "errorCode": n, "error": "..."}) and its text to onAnswer.
	/// </summary>
	private void Post(string msg, object data, Action<JObject, string> onAnswer)
	{
		JObject body = new JObject
		{
			["msg"] = msg,
			["userID"] = m_UserID,
			["password"] = m_Password,
			["data"] = data == null ? new JObject() : JObject.FromObject(data),
		};
		StartCoroutine(PostRoutine(msg, body.ToString(Formatting.None), onAnswer));
	}

	private IEnumerator PostRoutine(string msg, string body, Action<JObject, string> onAnswer)
	{
		int ticket = m_NextTicket++;
		while (ticket != m_ServingTicket)
		{
			yield return null;
		}
		try
		{
			IEnumerator send = SendRoutine(msg, body, onAnswer);
			while (send.MoveNext())
			{
				yield return send.Current;
			}
		}
		finally
		{
			m_ServingTicket++;
		}
	}

	private IEnumerator SendRoutine(string msg, string body, Action<JObject, string> onAnswer)
	{
		JObject answer = null;
		string text = null;
		if (string.IsNullOrEmpty(Settings.serverAddress))
		{
			answer = Failure(ERROR_NO_ANSWER, "no server address");
		}
		else
		{
			using (UnityWebRequest request = UnityWebRequest.Post(Settings.serverAddress, body, "application/json"))
			{
				yield return request.SendWebRequest();
				if (request.isNetworkError)
				{
					answer = Failure(ERROR_NO_ANSWER, request.error);
				}
				else if (request.isHttpError)
				{
					answer = Failure((int)request.responseCode, request.error);
				}
				else
				{
					text = request.downloadHandler.text;
					try
					{
						answer = JObject.Parse(text);
					}
					catch (JsonReaderException e)
					{
						answer = Failure(ERROR_BAD_ANSWER, e.Message);
					}
				}
			}
		}
		if ((bool?)answer["success"] != true)
		{
			Debug.LogWarning("ServerManager: " + msg + " failed, errorCode " + answer["errorCode"] + ": " + answer["error"]);
		}
		onAnswer(answer, text ?? answer.ToString(Formatting.None));
	}

	private static JObject Failure(int errorCode, string error)
	{
		return new JObject { ["success"] = false, ["errorCode"] = errorCode, ["error"] = error };
	}
}
