/*
 * Declares the authentication contract: set an endpoint, authenticate with an API key, secret,
 * service list and identity, and link another identity. Events report success, renewal and failure
 * of authentication and of linking. Also lists the identity kinds.
 */
using System;
using MiniJSON;
using Aether;
using Com.Dorvivo.Minilegend;
using UnityEngine;

namespace Aether
{
	public interface AuthService : AetherService
	{

		void SetEndpoint(string endpoint);

		void Authenticate(string apiKey, string secret, string[] services, AetherIdentity ident);

		void LinkIdentity(AetherIdentity altId);

		event EventHandler<AuthEventArgs> OnAuthenticated;

		event EventHandler<AuthEventArgs> OnAuthenticationRenewed;

		event EventHandler<NetErrorEventArgs> OnAuthenticationFailed;
		
		event EventHandler OnLinkIdentity;

		event EventHandler<NetErrorEventArgs> OnLinkIdentityFailed;
	}

	public enum IdentityType{
		MASTER,
		USERPW,
		CUSTOM,
		FACEBOOK
	}
}
