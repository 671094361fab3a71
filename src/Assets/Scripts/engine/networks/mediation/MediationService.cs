/*
 * Defines the mediation service name and a contract that preloads, starts and stops events by
 * placement id, with optional data for preload and start. Results come back as events for init
 * failure, preload, start, click, stop, reward confirmation or failure, and availability changes.
 * A bool switch covers suppression.
 */
using System;
using System.Collections.Generic;
using MiniJSON;
using Aether;

namespace Aether
{
	public static class Mediation
	{

		public const string SERVICE_NAME = "mediation";
	}

	public interface MediationService : AetherService
	{

		event EventHandler<NetErrorEventArgs> DidFailToInit;
		event EventHandler<MediationEventArgs> DidPreload;
		event EventHandler<MediationErrorEventArgs> DidFailToPreload;
		event EventHandler<MediationEventArgs> DidStart;
		event EventHandler<MediationErrorEventArgs> DidFailToStart;
		event EventHandler<MediationEventArgs> DidClick;
		event EventHandler<MediationEventArgs> DidStop;
		event EventHandler<MediationEventArgs> DidConfirmReward;
		event EventHandler<MediationErrorEventArgs> DidFailReward;
		event EventHandler<MediationEventArgs> DidChangeAvailability;

		void PreloadEvent(string PlacementId, Dictionary<string, object> optData);
		void StartEvent(string PlacementId, Dictionary<string, object> optData);
		void SuppressEvents(bool active);
		void StopEvent(string PlacementId);

	}
}
