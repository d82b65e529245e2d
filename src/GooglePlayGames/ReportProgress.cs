/*
 * Signature for reporting progress toward an id, with a boolean result callback.
 */
using GooglePlayGames.BasicApi.Multiplayer;
using System;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames
{
    internal delegate void ReportProgress(string id, double progress, Action<bool> callback);
}
