// Messages that change the player's state, round trips to the game server stand-in: the answer
// reaches LocalUser through the managers, and a refused message reaches the caller as an error.
using System;
using System.Linq;
using ServerObjects;
using UnityEngine;
using Xunit;

public class ServerMessageTests : GameTest
{
	public ServerMessageTests()
	{
		Environment.SetEnvironmentVariable("GAME_ENDPOINTS_URL", GameServer.Start() + "endpoints");
		Scenes.Register();
		LoginTests.FetchEndpoints();
		LoginTests.LoginScene();
		Assert.True(LoginManager.loggedIn);
	}

	public override void Dispose()
	{
		base.Dispose();
		GameServer.Stop();
		Environment.SetEnvironmentVariable("GAME_ENDPOINTS_URL", null);
		LoginManager.Reset();
		Settings.serverAddress = string.Empty;
	}

	private static ServerObj_Response Wait(Action<Action<ServerObj_Response>> send)
	{
		ServerObj_Response answer = null;
		send(r => answer = r);
		Assert.True(PlayerLoop.RunUntil(() => answer != null, 100), "no answer");
		return answer;
	}

	[Fact]
	public void AddItemChangesTheItemCount()
	{
		int itemID = GSItem.data.Values.First().ID;
		int before = BlitzHelper.currentUser.items.TryGetValue(itemID, out int held) ? held : 0;

		ServerObj_Response answer = Wait(done => ServerManager.Instance.SendMSG_addItem(itemID, 2, false, done));

		Assert.True(answer.success);
		Assert.Equal(before + 2, BlitzHelper.currentUser.items[itemID]);
	}

	[Fact]
	public void RenamingWithoutEnoughCrownsIsRefused()
	{
		int cost = GSProperties.ByIdAsInt("rename player cost crowns");
		Assert.True(cost > 0);

		// Each rename spends the cost, until the crowns are short.
		ServerObj_Response answer = null;
		for (int i = 0; i < 100; i++)
		{
			long crowns = CurrencyManager.getCurrency(CurrencyManager.HARD_CURRENCY_TYPE);
			answer = Wait(done => ServerManager.Instance.SendMSG_changeUserNameWithCost("Name" + i, done));
			if (!answer.success) break;
			Assert.Equal(crowns - cost, CurrencyManager.getCurrency(CurrencyManager.HARD_CURRENCY_TYPE));
		}

		Assert.False(answer.success);
		Assert.Equal(Messages.NOT_ENOUGH_CURRENCY, answer.errorCode);
		Assert.True(CurrencyManager.getCurrency(CurrencyManager.HARD_CURRENCY_TYPE) < cost);
	}
}
