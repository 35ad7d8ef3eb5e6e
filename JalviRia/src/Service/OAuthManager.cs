/*
 * Keeps an OAuth session alive on a background worker thread. Init creates the client and starts
 * the worker, SetCredentials supplies the sign-in data, and Shutdown ends the loop. Each cycle,
 * CheckSelfServices renews tokens shortly before they expire: it tries the refresh token first and
 * falls back to a full login. A new token counts only once the extended user data can be fetched
 * with it, and the outcome is published through OnOAuthAccessToken and OnTokenInfo. Token fields
 * and isauth are shared between the worker and callers of SetCredentials and ResetAuth, and while
 * unauthorized the worker retries with a back-off of one to thirty minutes.
 */
using syrotor.api.poauth;
using syrotor.api.poauth.defination;
using Client = syrotor.api.poauth.Client;
using System;
using System.Net;
using System.Threading;

namespace JalviRia.Service
{
    public class OAuthManager
    {
        /// <summary>
        /// ShutdownThread clears this, and the worker loop runs only while both this and
        /// Internal.ThreadsActive are true.
        /// </summary>
        private bool Active = true;
        private Client myOAuthClient;
        /// <summary>
        /// User data from the last token that passed the check in SetTokenData; null after any
        /// reset or failure.
        /// </summary>
        private InternalDataResponse myTokenInfo;
        private bool unlockthreads;
        private Thread ConWorkerThread;
        /// <summary>
        /// Credentials are kept so that later cycles can log in again; _CheckCredentials requires
        /// all three.
        /// </summary>
        private string _user;
        private string _pwd;
        private uint _mno;
        /// <summary>
        /// Set only by SetTokenData after user data was fetched; it picks which branch of the
        /// worker loop runs.
        /// </summary>
        private bool isauth;

        public string access_token { get; private set; }
        public DateTime access_token_validto { get; private set; }
        /// <summary>
        /// Two minutes before the real expiry, so tokens are renewed early; for example, expires_in
        /// 3600 gives validto at now+60 min and this at now+58 min.
        /// </summary>
        private DateTime access_token_validtocheck { get; set; }
        public string refresh_token { get; private set; }
        public DateTime refresh_token_validto { get; private set; }
        private DateTime refresh_token_validtocheck { get; set; }

        /// <summary>
        /// Handlers receive the new access token, or null whenever the session is cleared.
        /// </summary>
        internal delegate void EventOAuthAccessTokenDelegate(String token);
        internal event EventOAuthAccessTokenDelegate OnOAuthAccessToken;

        internal delegate void EventTokenInfoDelegate(InternalDataResponse TokenInfo);
        internal event EventTokenInfoDelegate OnTokenInfo;

        /// <summary>
        /// Handler exceptions are caught and logged, so a failing subscriber does not escape into
        /// the worker thread or the caller.
        /// </summary>
        public void DoOnTokenInfo(InternalDataResponse TokenInfo)
        {
            try
            {
                if (OnTokenInfo != null)
                    OnTokenInfo(TokenInfo);
            }
            catch (Exception ex)
            {
                Internal.LogErrorMessage("DoOnTokenInfo", ex, true);
            }
        }

        /// <summary>
        /// Logs only whether a token is present, masking it as "***", then raises the event.
        /// </summary>
        private void _OnOAuthAccessToken(String item)
        {
            Internal.LogInfoMessage("OnOAuthAccessToken [" + (item != null ? "***" : "") + "]", true);
            DoOnOAuthAccessToken(item);
        }
        public void DoOnOAuthAccessToken(String token)
        {
            try
            {
                if (OnOAuthAccessToken != null)
                    OnOAuthAccessToken(token);
            }
            catch (Exception ex)
            {
                Internal.LogErrorMessage("DoOnOAuthAccessToken [" + (token != null ? "***" : "") + "]", ex, true);
            }
        }

        /// <summary>
        /// The worker starts at once and runs OAuthWorkerAction until Active or
        /// Internal.ThreadsActive turns false.
        /// </summary>
        private void InitThreads()
        {
            ConWorkerThread = new Thread(new ThreadStart(OAuthWorkerAction));
            ConWorkerThread.Start();

            unlockthreads = true;
        }

        /// <summary>
        /// Nothing happens without complete credentials or before the access token's check time.
        /// Because the second test re-reads the check time, login runs only if the refresh did not
        /// succeed; a refresh whose user-data fetch fails resets the check time to MinValue, so
        /// login follows it too.
        /// </summary>
        private void CheckSelfServices()
        {
            if (!_CheckCredentials())
                return;

            if (access_token_validtocheck < DateTime.UtcNow) {

                // #1 try refresh
                if (!String.IsNullOrWhiteSpace(refresh_token) && refresh_token_validtocheck > DateTime.UtcNow)
                {
                    // The expiry fields of the refresh response are cast to int before they go to
                    // SetTokenData.
                    var refresh = myOAuthClient.Refresh(refresh_token);
                    if (refresh.State == HttpStatusCode.OK)
                        SetTokenData(refresh.Data.access_token, (int)refresh.Data.acc_expires_in, refresh.Data.refresh_token, (int)refresh.Data.ref_expires_in);
                    else
                    {
                        // A rejected refresh token is dropped, so later cycles go straight to
                        // login.
                        refresh_token = null;

                        refresh_token_validto = DateTime.MinValue;
                        refresh_token_validtocheck = DateTime.MinValue;
                    }
                }


                // #2 Logon
                if (access_token_validtocheck < DateTime.UtcNow)
                    LogonMyService();
            }
        }

        /// <summary>
        /// Valid input stores the credentials and forces a fresh login at the next check. Invalid
        /// input, such as mno 0 or a blank password, clears all credentials and tokens, raises both
        /// events with null and returns false.
        /// </summary>
        public bool SetCredentials(String user, String passwd, UInt32 mno)
        {
            if (mno > 0 && !String.IsNullOrWhiteSpace(user) && !String.IsNullOrWhiteSpace(passwd))
            {
                _user = user;
                _pwd = passwd;
                _mno = mno;
                // Tokens of earlier credentials are not refreshed: the next check signs in anew.
                access_token_validtocheck = DateTime.MinValue;
                refresh_token = null;

                return true;
            }
            else
            {
                _user = null;
                _pwd = null;
                _mno = 0;

                isauth = false;

                access_token_validto = DateTime.MinValue;
                refresh_token_validto = DateTime.MinValue;
                access_token_validtocheck = DateTime.MinValue;
                refresh_token_validtocheck = DateTime.MinValue;
                access_token = null;
                refresh_token = null;

                myTokenInfo = null;

                _OnOAuthAccessToken(access_token);
                DoOnTokenInfo(myTokenInfo);

                return false;
            }
        }

        /// <summary>
        /// True only when mno is nonzero and neither user nor password is blank.
        /// </summary>
        private bool _CheckCredentials()
        {
            if (_mno > 0 && !String.IsNullOrWhiteSpace(_user) && !String.IsNullOrWhiteSpace(_pwd))
                return true;
            else
                return false;
        }

        /// <summary>
        /// The arguments 0 and true are passed as they stand. A failed login only clears isauth,
        /// and a successful one goes through SetTokenData.
        /// </summary>
        private void LogonMyService()
        {
            var login = myOAuthClient.Login(_user, _pwd, _mno, 0, true);
            if (login.State == HttpStatusCode.OK)
            {
                SetTokenData(login.Data.access_token, login.Data.acc_expires_in, login.Data.refresh_token, login.Data.ref_expires_in);
            }
            else
                isauth = false;
        }

        /// <summary>
        /// Expiry times come from the seconds given, and the user-data fetch then confirms the
        /// token. For example, acc_expires_in 300 gives validto at now+5 min and the check time at
        /// now+3 min, while a value under 120 gives a check time that has already passed, so the
        /// next cycle renews again. ToUniversalTime leaves these values unchanged because they are
        /// built from UtcNow.
        /// </summary>
        private void SetTokenData(String access_token, int acc_expires_in, String refresh_token, int ref_expires_in)
        {
            this.access_token = access_token;
            this.refresh_token = refresh_token;
            access_token_validto = DateTime.UtcNow.AddSeconds(acc_expires_in);
            refresh_token_validto = DateTime.UtcNow.AddSeconds(ref_expires_in);
            access_token_validtocheck = access_token_validto.AddMinutes(-2).ToUniversalTime();
            refresh_token_validtocheck = refresh_token_validto.AddMinutes(-2).ToUniversalTime();


            var userdata = myOAuthClient.GetExtendUserdata(this.access_token);
            if(userdata.State == HttpStatusCode.OK)
            {
                myTokenInfo = userdata.Data;

                isauth = true;

                _OnOAuthAccessToken(this.access_token);
                DoOnTokenInfo(myTokenInfo);
            }
            else
            {
                // A token whose user data cannot be read is treated like a failed sign-in: all
                // token state is cleared and nulls are published.
                isauth = false;

                access_token_validto = DateTime.MinValue;
                refresh_token_validto = DateTime.MinValue;
                access_token_validtocheck = DateTime.MinValue;
                refresh_token_validtocheck = DateTime.MinValue;
                this.access_token = null;
                this.refresh_token = null;

                myTokenInfo = null;

                _OnOAuthAccessToken(this.access_token);
                DoOnTokenInfo(myTokenInfo);
            }
        }



        /// <summary>
        /// Clears tokens and publishes nulls but keeps the credentials. With isauth false, the
        /// worker's retry branch logs in again after the one-minute back-off.
        /// </summary>
        public void ResetAuth()
        {
            isauth = false;

            access_token_validto = DateTime.MinValue;
            refresh_token_validto = DateTime.MinValue;
            access_token_validtocheck = DateTime.MinValue;
            refresh_token_validtocheck = DateTime.MinValue;
            access_token = null;
            refresh_token = null;

            myTokenInfo = null;

            _OnOAuthAccessToken(access_token);
            DoOnTokenInfo(myTokenInfo);
        }


        private void OAuthWorkerAction()
        {
            // Back-off state; retry_cnt counts attempts made while unauthorized.
            int retry_cnt = 0;
            DateTime retry_lastdt = DateTime.MinValue;
            int retry_minutes = 1;

            // Makes the first cycle call CheckSelfServices even though isauth starts out false.
            bool needFirstCheck = true;
            double refreshcycle_s = 20; // check every 20 seconds
            DateTime refreshcycle_lastdt = DateTime.MinValue;

            if (Internal.ThreadsActive && Active)
                do
                {
                    // refresh cycle
                    var timepassed = DateTime.Now.Subtract(refreshcycle_lastdt);
                    // The MinValue test makes the first pass run at once; after that the body runs
                    // about every 20 seconds.
                    if (timepassed.TotalSeconds > refreshcycle_s || refreshcycle_lastdt == DateTime.MinValue)
                    {
                        refreshcycle_lastdt = DateTime.Now;

                        if (isauth || needFirstCheck)
                        {
                            // Kept so that only the change from unauthorized to authorized is
                            // logged.
                            bool wasauthok = isauth;

                            CheckSelfServices();

                            needFirstCheck = false;

                            // Logs only the change from unauthorized to authorized, not every
                            // successful check. The token info is read once, as another thread's
                            // ResetAuth may clear it meanwhile.
                            var tokenInfo = myTokenInfo;
                            if (!wasauthok && isauth && tokenInfo != null)
                            {
                                String username = "";
                                if (tokenInfo.name != null)
                                    username = tokenInfo.name.surname + ", " + tokenInfo.name.givenname + " - " + tokenInfo.name.company;
                                Internal.LogInfoMessage("authorized: " + username + (tokenInfo.mail != null ? " (" + tokenInfo.mail + ")" : "") + ", filemode: " + configload.opt_fwn + " (" + configload.opt_fw + ")", true);
                            }
                        }
                        else
                            if (Internal.ThreadsActive && Active && !isauth)
                        {
                            // The first unauthorized cycle starts the back-off: it records the
                            // start and logs the time of the first attempt, one minute later.
                            if (retry_cnt == 0 && retry_lastdt == DateTime.MinValue)
                            {
                                retry_minutes = 1;//start@1min
                                retry_lastdt = DateTime.Now;
                                Internal.LogMessage("Unauthorized (next try@" + DateTime.Now.AddMinutes(retry_minutes) + ")", syrotor.logging.LogLevel.NOTICE, true);
                            }
                            // The interval is raised at 5, 10 and 20 attempts and beyond 30. Each
                            // raise restarts the wait from now, and the retry_minutes guard makes
                            // it log only once. For example, attempts 1 to 5 are one minute apart,
                            // and then the wait becomes 5 minutes.
                            if (retry_cnt == 5 && retry_minutes < 5) { retry_minutes = 5; retry_lastdt = DateTime.Now; Internal.LogErrorMessage("Unauthorized (next try@" + DateTime.Now.AddMinutes(retry_minutes) + ")", true); }
                            if (retry_cnt == 10 && retry_minutes < 10) { retry_minutes = 10; retry_lastdt = DateTime.Now; Internal.LogErrorMessage("Unauthorized (next try@" + DateTime.Now.AddMinutes(retry_minutes) + ")", true); }
                            if (retry_cnt == 20 && retry_minutes < 20) { retry_minutes = 20; retry_lastdt = DateTime.Now; Internal.LogErrorMessage("Unauthorized (next try@" + DateTime.Now.AddMinutes(retry_minutes) + ")", true); }
                            if (retry_cnt > 30 && retry_minutes < 30) { retry_minutes = 30; retry_lastdt = DateTime.Now; Internal.LogErrorMessage("Unauthorized (next try@" + DateTime.Now.AddMinutes(retry_minutes) + ")", true); }

                            timepassed = DateTime.Now.Subtract(retry_lastdt);
                            // Elapsed time must strictly exceed the interval, so a one-minute wait
                            // lasts just over one minute.
                            if (timepassed.TotalMinutes > retry_minutes)
                            {
                                // reset
                                retry_lastdt = DateTime.Now;
                                retry_cnt++;

                                CheckSelfServices();

                                // Success sets isauth, so the next cycle is back in the normal
                                // branch, and a later loss of authorization starts the back-off
                                // again at one minute.
                                var tokenInfo = myTokenInfo;
                                if (isauth && tokenInfo != null)
                                {
                                    // These are the initial values that the first-failure test
                                    // above checks for.
                                    retry_cnt = 0;
                                    retry_lastdt = DateTime.MinValue;
                                    String username = "";
                                    if (tokenInfo.name != null)
                                        username = tokenInfo.name.surname + ", " + tokenInfo.name.givenname + " - " + tokenInfo.name.company;
                                    Internal.LogInfoMessage("authorized: " + username + (tokenInfo.mail != null ? " (" + tokenInfo.mail + ")" : "") + ", filemode: " + configload.opt_fwn + " (" + configload.opt_fw + ")", true);
                                }
                            }
                        }
                    }
                    // Limits how often the loop polls, and so how quickly a cleared Active flag is
                    // noticed.
                    Thread.Sleep(700); // min for better ui
                } while (Internal.ThreadsActive && Active);

            Internal.LogInfoMessage("OAuthWorkerAction END", true);
        }

        /// <summary>
        /// Clearing Active lets the loop end at its next condition check. Join waits up to 3000 ms
        /// before Abort, and any exception from either is swallowed.
        /// </summary>
        private void ShutdownThread()
        {
            Active = false;
            if (ConWorkerThread != null)
            {
                try
                {
                    if (!ConWorkerThread.Join(3000))
                        ConWorkerThread.Abort();
                }
                catch{}
            }
        }

        public void Init()
        {
            // The worker starts only after the client exists, since every cycle calls it.
            // Credentials set after Init take effect at the next retry.
            myOAuthClient = new Client(Internal.OAUTHENDPOINT, null, null, false, 60000);
            if (myOAuthClient != null)
                InitThreads();
        }
        /// <summary>
        /// Runs ShutdownThread, which stops the worker thread.
        /// </summary>
        public void Shutdown()
        {
            unlockthreads = false;
            ShutdownThread();
        }
    }
}
