// The SDK services (#12): the Aether SDK and its services, ads, analytics, notifications, options, audio, tutorial, debug.
using AetherAndroid;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class ServicesTests : EngineTest
	{
		static T Service<T>(string name) where T : class { return Aether.SDK.getService(name) as T; }

		[Fact]
		public void SdkStartsEveryServiceAndSignsTheDeviceIn()
		{
			bool initialized = false;
			System.Action onInit = () => initialized = true;
			Aether.SDK.OnSDKInitialized += onInit;
			var integration = new GameObject("AetherSDKIntegration").AddComponent<AetherSDKIntegration>();
			PlayerLoop.RunFrames(3);
			Aether.SDK.OnSDKInitialized -= onInit;

			Assert.True(initialized);
			Assert.NotNull(Service<Aether.AuthService>("auth"));
			Assert.NotNull(Service<Aether.AnalyticsService>("analytics"));
			Assert.NotNull(Service<Aether.LocaleService>("locale"));
			Assert.NotNull(Service<Aether.MediationService>("mediation"));
			Assert.Equal(integration.PRODUCTION_URL, AetherNative.Endpoint);
			Assert.Equal(new[] { "mediation" }, AetherNative.AuthorizedServices);
			Assert.Contains(AetherNative.Account.Identities, i => i.IdType == "device" && i.Id == AetherNative.DeviceId);
			Assert.Equal("en", Service<Aether.LocaleService>("locale").getCurrentLocale());
		}
	}
}
