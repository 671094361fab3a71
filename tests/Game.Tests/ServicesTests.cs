// The SDK services (#12): the Aether SDK and its services, ads, analytics, notifications, options, audio, tutorial, debug.
using System.Collections.Generic;
using System.Reflection;
using AetherAndroid;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class ServicesTests : EngineTest
	{
		public ServicesTests()
		{
			// A new start of the program: AdManager's statics as a fresh process has them.
			typeof(AdManager).GetField("mediationReady", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
			typeof(AdManager).GetField("UID", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		}

		static T Service<T>(string name) where T : class { return Aether.SDK.getService(name) as T; }

		[Fact]
		public void SdkStartsEveryServiceAndSignsTheDeviceIn()
		{
			bool initialized = false;
			System.Action onInit = () => initialized = true;
			Aether.SDK.OnSDKInitialized += onInit;
			using var run = new GameRun();
			run.Start();
			PlayerLoop.RunFrames(4);
			Aether.SDK.OnSDKInitialized -= onInit;

			Assert.True(initialized);
			Assert.NotNull(Service<Aether.AuthService>("auth"));
			Assert.NotNull(Service<Aether.AnalyticsService>("analytics"));
			Assert.NotNull(Service<Aether.LocaleService>("locale"));
			Assert.NotNull(Service<Aether.MediationService>("mediation"));
			Assert.Equal(Object.FindObjectOfType<AetherSDKIntegration>().PRODUCTION_URL, AetherNative.Endpoint);
			Assert.Equal(new[] { "mediation" }, AetherNative.AuthorizedServices);
			Assert.Contains(AetherNative.Account.Identities, i => i.IdType == "device" && i.Id == AetherNative.DeviceId);
			Assert.Equal("en", Service<Aether.LocaleService>("locale").getCurrentLocale());
		}

		[Fact]
		public void AdsPreloadAfterSignInAndAReadyAdRewards()
		{
			using var run = new GameRun();
			run.Start();
			PlayerLoop.RunFrames(2);
			AdManager.RequestAd("homepagevideo");	// before the SDK is up: kept until it is
			PlayerLoop.RunFrames(3);

			// Sign-in hands the player's id on (PlayerAPIHandler's login), and its callback asks for the home screen ad.
			AdManager.Initialize("player-1", ok => { if (ok) AdManager.RequestAd("homescreen"); });
			PlayerLoop.RunFrames(3);
			Assert.Contains(AetherNative.Account.Identities, i => i.IdType == "custom" && i.Id == "player-1");
			Assert.Equal(new[] { "homepagevideo", "homescreen" }, AetherNative.Preloads);
			Assert.True(AdManager.IsAdReady("homepagevideo"));

			// An ad never asked for is not ready, so the callers don't show it.
			Assert.False(AdManager.IsAdReady("finishrace"));

			var rewarded = new List<string>();
			AdManager.Instance.AdRewardReceived += id => rewarded.Add(id);
			AdManager.ShowAd("homepagevideo");
			PlayerLoop.RunFrames(3);
			Assert.Equal(new[] { "homepagevideo" }, rewarded);
			Assert.Equal(new[] { "homepagevideo" }, AetherNative.Rewards);
			Assert.False(AdManager.IsAdReady("homepagevideo"));
		}
	}
}
