/*
 * Runs the interactive sign-in flow for the sync connector with Windows Forms dialogs and persists
 * its results through IConfigurationLoader. GetNewLoginToken shows the login form until three
 * submissions fail and posts credentials through WebAssistant. ValidateLogin and
 * ValidateConnectorSelected build on it, keeping the returned token under "Token" and a chosen
 * connector key under "ConnectorId". MapConnectorIdsToClinics lets the user pair each clinic with
 * a connector and stores each pair under a "ClinicID" plus practice number key, the format
 * ConfigurationLoader reads back. Requests are named by setting keys such as "Login" and
 * "ValidateToken", which ConfigurationLoader.DefaultValue maps to API paths.
 */
using DallaTor.Common.Forms;
using DallaTor.Common.Interfaces;
using DallaTor.Common.SyncHelper;
using DallaTor.Common.SyncHelper.WebResults;
using DallaTor.Data.Objects;
using DallaTor.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security;
using System.Windows.Forms;

namespace DallaTor.Common.Services
{
    public class LoginService
    {
        /// <summary>
        /// Held as object because the static Logger.Log overload takes the logger untyped and casts
        /// it to ILog.
        /// </summary>
        private static readonly object logger = DallaTor.Logging.Logger.GetLogger(typeof(LoginService));

        private readonly IWebAssistant webAssistant;
        private readonly IConfigurationLoader configLoader;

        /// <summary>
        /// The WebAssistant is built from the same loader, so both work from the same settings.
        /// </summary>
        public LoginService(IConfigurationLoader configLoader)
        {
            webAssistant = new WebAssistant(configLoader);
            this.configLoader = configLoader;
        }

        public bool ValidateConnectorSelected()
        {
            // A stored connector key ends the check at once. An unset key reads as an empty string
            // from the loader's defaults, which sends the flow into login.
            if (!string.IsNullOrWhiteSpace(GetConnectorGuid()))
                return true;

            // Get User Info, then current TORs
            var getNewLoginResult = GetNewLoginToken();
            // The token is saved before the connector check, so it persists even when the account
            // has no connectors or the user cancels the chooser.
            if (getNewLoginResult.IsSuccess)
            {
                // Save token
                SaveToken(getNewLoginResult.Result.Token);

                if (getNewLoginResult.Result.DentrixConnectors == null || getNewLoginResult.Result.DentrixConnectors.Count == 0)
                {
                    MessageBox.Show("Your BelmeTix account is incomplete!  Please contact support to ensure your account is configured properly.", 
                        "DallaTor", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
                    return false;
                }
                else
                {
                    // Only OK with a selection returns true; cancelling, or closing without a
                    // selection, falls through to false.
                    using var chooseLocationForm = new ChooseLocationForm();
                    chooseLocationForm.Locations = getNewLoginResult.Result.DentrixConnectors;
                    var showFormResult = chooseLocationForm.ShowDialog();

                    if (showFormResult == DialogResult.OK)
                    {
                        var selectedLocation = chooseLocationForm.SelectedLocation;

                        if (selectedLocation != null)
                        {
                            SaveConnectorGuid(selectedLocation.DentrixConnectorkey);
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Prompts for a fresh login on every call. Returns true only after the mapping dialog
        /// closes with a result other than Cancel and its pairs are saved; every other path shows a
        /// message or logs and returns false.
        /// </summary>
        public bool MapConnectorIdsToClinics(List<PracticeRecord> clinicList)
        {
            // Get User Info, then current TORs
            var getNewLoginResult = GetNewLoginToken();
            if (getNewLoginResult != null)
            {
                if (getNewLoginResult.Result == null || getNewLoginResult.Result.DentrixConnectors == null || getNewLoginResult.Result.DentrixConnectors.Count == 0)
                {
                    Logger.Log(logger, "ObdaNia Account not configured", Logger.ELogLevel.Info);
                    MessageBox.Show("It appears your ObdaNia account it not yet configured for integrations.  Open your account settings and set up an integration first.", "ObdaNia Login");
                }
                else if (getNewLoginResult.Result.DentrixConnectors.Count < clinicList.Count)
                {
                    // Each clinic needs its own connector, so fewer connectors than clinics stops
                    // here: 3 clinics with 2 connectors shows the shortage message and returns
                    // false.
                    Logger.Log(logger, "ObdaNia Account:  Not enough integrations available", Logger.ELogLevel.Info);
                    MessageBox.Show($"The targeted database has {clinicList.Count} clinics. All clinics must be mapped to a ObdaNia Integration ID.  Your account only has {getNewLoginResult.Result.DentrixConnectors.Count} Integration ID.  Please visit sync-api.example and update your available Integrations.", "Missing Integration Identifiers");
                }
                else
                {
                    Logger.Log(logger, "Launching Clinic Map to Connector Dialog", Logger.ELogLevel.Info);

                    using var mapClinicForm = new MapClinicToConnectorForm();
                    mapClinicForm.Locations = getNewLoginResult.Result.DentrixConnectors;
                    mapClinicForm.SetClinics(clinicList);

                    if (mapClinicForm.ShowDialog() == DialogResult.Cancel)
                        Logger.Log(logger, "User Cancelled Clinic Mapping Dialog", Logger.ELogLevel.Info);
                    else
                    {
                        var results = mapClinicForm.GetMappingResults();
                        foreach (var practiceRecord in results.Keys)
                        {
                            var siteLocation = results[practiceRecord];
                            // The key is "ClinicID" plus the practice ID, e.g. practice 7 becomes
                            // "ClinicID7", matching what GetClinicKeys parses. SaveSetting writes
                            // the configuration once per pair.
                            configLoader.SaveSetting($"ClinicID{practiceRecord.PracticeID.ToString()}", siteLocation.DentrixConnectorkey);
                        }
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// A token that fails server validation triggers the login dialog, and false is returned
        /// only when no non-blank token is left afterwards. A 404 during validation surfaces from
        /// here as HttpRequestException.
        /// </summary>
        public bool ValidateLogin()
        {
            // Get existing token, if we have one, else get a new one
            var token = GetLocalLoginToken();
            var connectorId = GetConnectorGuid();

            // Validate existing token
            if (!ValidLoginToken(token))
            {
                // Old or non-existing token
                var newLoginResult = GetNewLoginToken();

                if (newLoginResult.IsSuccess)
                {
                    token = newLoginResult.Result.Token;
                    SaveToken(token);
                }

                if (string.IsNullOrWhiteSpace(token))
                    return false;
            }

            return true;
        }       

        /// <summary>
        /// Validate the token with the server
        /// </summary>
        private bool ValidLoginToken(string token)
        {
            Logger.Log(logger, "Validating Login Token...", Logger.ELogLevel.Info);

            // A blank token is rejected without contacting the server.
            if (!string.IsNullOrWhiteSpace(token))
            {
                var tokenValidation = webAssistant.SubmitPost<LoginValidateResponse>(
                    "ValidateToken", 
                    null, 
                    new Dictionary<string, object>() { { "Token", token } });
                if (tokenValidation.StatusCode == 200)
                {
                    Logger.Log(logger, "Success", Logger.ELogLevel.Info);
                    return true;
                }
                // 404 is treated as a missing host and thrown rather than returned; any other
                // non-200 status counts as an invalid token.
                if (tokenValidation.StatusCode == 404)
                {
                    Logger.Log(logger, "Login host not not found", Logger.ELogLevel.Error);
                    throw new HttpRequestException("Login host not found");
                }
            }
            
            Logger.Log(logger, "Token Invalid/Expired", Logger.ELogLevel.Error);
            return false;
        }

        public LoginResponse GetNewLoginToken()
        {
            Logger.Log(logger, "Launching Login Form", Logger.ELogLevel.Info);

            // One form instance is reused for all attempts, so the username stays filled between
            // retries; the form is disposed when the method returns.
            using var loginForm = new ObdaNiaLoginForm();
            var showFormResult = DialogResult.OK;
            int attempt = 0;

            // The loop stops on the first non-OK dialog result or after three failed submissions.
            // Example: three wrong passwords leave attempt at 3 with the result still OK, which
            // selects the maximum-attempts reason below.
            while (attempt < 3 && showFormResult == DialogResult.OK)
            {
                showFormResult = loginForm.ShowDialog();

                if (showFormResult == DialogResult.OK)
                {
                    Logger.Log(logger, "Contacting Authentication Servers", Logger.ELogLevel.Info);
                    var loginresult = webAssistant.SubmitPost<LoginResponse>("Login",
                                          null,
                                          new Dictionary<string, object>() {
                                {"Username", loginForm.Username},
                                {"Password", loginForm.Password }});

                    if (loginresult.IsSuccess)
                        return loginresult;
                    else
                    {
                        // Wrong login or password, retry
                        loginForm.Password = string.Empty;
                        attempt++;
                        Logger.Log(logger, $"Failed login attempt {attempt}", Logger.ELogLevel.Error);
                    }
                }
            }

            var reason = "User cancelled submission";
            if (showFormResult == DialogResult.OK)
                reason = "Maximum login attempts reached";

            Logger.Log(logger, reason, Logger.ELogLevel.Error);
            MessageBox.Show(reason, "BelmeTix");

            // Failures return a fresh LoginResponse rather than null; ValidateConnectorSelected
            // and ValidateLogin test IsSuccess on it.
            return new LoginResponse();    // Failed login
        }

        #region Settings Reads and Writes

        /// <summary>
        /// These keys have no entry in the loader's defaults, so unset values read as empty
        /// strings.
        /// </summary>
        private string GetConnectorGuid()
        {
            return configLoader.GetSetting("ConnectorId");
        }

        private void SaveConnectorGuid(string dentrixConnectorkey)
        {
            configLoader.SaveSetting("ConnectorId", dentrixConnectorkey);
        }

        private string GetLocalLoginToken()
        {
            return configLoader.GetSetting("Token");
        }

        /// <summary>
        /// Overwrites any stored token and saves the configuration immediately.
        /// </summary>
        public void SaveToken(string token)
        {
            configLoader.SaveSetting("Token", token);
        }

        #endregion
    }
}
