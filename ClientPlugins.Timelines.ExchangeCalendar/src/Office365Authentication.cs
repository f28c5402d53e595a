/*
 * Obtains Microsoft Graph tokens through MSAL and hands each result, with the serialized cache, to
 * the shared Office365Credentials. A silent refresh replays the saved cache through the
 * before-access hook and falls back to interactive sign-in when MSAL needs UI. The after-access
 * hook refreshes _cache, so credentials are set only after each token call.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using Finkit.ManicTime.Shared.Logging;

#nullable enable

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class Office365Authentication
    {
        private readonly Office365Credentials _globalCredentials;

        /// <summary>
        /// The read hook loads from these bytes and the write hook replaces them; the field stays
        /// null until a cache is stored or written.
        /// </summary>
        private byte[]? _cache;

        private const string CacheFormat = "MsalV3";

        public Office365Authentication(Office365Credentials globalCredentials)
        {
            _globalCredentials = globalCredentials;
        }

        public async Task AuthenticateAsync(CancellationToken cancellationToken)
        {
            try
            {
                var pca = PublicClientApplicationBuilder.Create(AuthenticationConstants.ClientId)
                    .WithAuthority(AadAuthorityAudience.AzureAdAndPersonalMicrosoftAccount, true)
                    .WithRedirectUri(AuthenticationConstants.ReplyUri)
                    .Build();

                // No before-access hook is set, so interactive sign-in starts from an empty cache
                // and _cache keeps only what this sign-in writes.
                pca.UserTokenCache.SetAfterAccess(WriteTokenCache);

                var authResult = await pca.AcquireTokenInteractive(AuthenticationConstants.GraphScopes)
                    .ExecuteAsync(cancellationToken);

                _globalCredentials.SetGlobalCredentials(authResult, _cache, CacheFormat);
            }
            catch (Exception e)
            {
                ApplicationLog.WriteError(e);
                throw;
            }
        }

        public async Task RefreshTokenSilentlyAsync(bool shouldAuthenticate, CancellationToken cancellationToken)
        {
            try
            {
                _cache = _globalCredentials.SerializedTokenCache;

                if (shouldAuthenticate)
                {
                    await AuthenticateAsync(cancellationToken).ConfigureAwait(false);
                    return;
                }

                var pca = PublicClientApplicationBuilder.Create(AuthenticationConstants.ClientId)
                    .WithRedirectUri(AuthenticationConstants.ReplyUri)
                    .Build();

                pca.UserTokenCache.SetBeforeAccess(ReadTokenCache);

                var accounts = await pca.GetAccountsAsync().ConfigureAwait(false);

                pca.UserTokenCache.SetAfterAccess(WriteTokenCache);

                // The account is null when the cache is empty or unreadable. MSAL then throws
                // MsalUiRequiredException, which the catch below turns into interactive sign-in.
                var result = await pca.AcquireTokenSilent(AuthenticationConstants.GraphScopes,
                        accounts.FirstOrDefault())
                    .ExecuteAsync();

                _globalCredentials.SetGlobalCredentials(result, _cache, CacheFormat);
            }
            catch (MsalUiRequiredException)
            {
                await AuthenticateAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                ApplicationLog.WriteError(e);
                throw;
            }
        }

        private void ReadTokenCache(TokenCacheNotificationArgs args)
        {
            if (_cache != null)
            {
                try
                {
                    // MSAL v3 is tried first because WriteTokenCache always writes that format. If
                    // both attempts fail, the cache stays empty and sign-in will need UI.
                    args.TokenCache.DeserializeMsalV3(_cache, true);
                }
                catch (Exception e)
                {
                    ApplicationLog.WriteError(e);

                    try
                    {
                        args.TokenCache.DeserializeAdalV3(_cache);
                    }
                    catch (Exception ex)
                    {
                        ApplicationLog.WriteError(ex);
                    }
                }
            }
        }

        private void WriteTokenCache(TokenCacheNotificationArgs args)
        {
            // Only a changed cache is reserialized, so a call that merely reads it keeps _cache as
            // loaded.
            if (args.HasStateChanged)
            {
                _cache = args.TokenCache.SerializeMsalV3();
            }
        }
    }
}
