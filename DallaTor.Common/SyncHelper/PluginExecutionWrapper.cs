/*
 * Calls into a plugin type only through reflection and exposes its methods as IPluginWrapper. The
 * constructor resolves every name from MethodConstants.GetAll to a public method on the plugin
 * type, once. Construct then creates the single instance those methods run on, so it must run
 * before any instance method is called. Every call goes through InvokeMethod, which passes the
 * string argument if there is one and parses the plugin's return value as JSON into an
 * ApiResponse. Two capability flags are read lazily from GetPluginAttributes and then cached.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using DallaTor.Common.Helpers;
using DallaTor.Common.Interfaces;
using DallaTor.Logging;

namespace DallaTor.Common.SyncHelper
{
    public class PluginExecutionWrapper : IPluginWrapper
    {
        private Type                              wrappedType;        //the type to be invoked
        /// <summary>
        /// Keyed by MethodConstants names. A name appears here only if the plugin type has a public
        /// method with that name.
        /// </summary>
        private Dictionary<string, MethodInfo>    availableMethods;     
        /// <summary>
        /// Null until Construct runs; InvokeMethod uses it as the target of every call.
        /// </summary>
        private object                            instance;
        /// <summary>
        /// Null means not yet asked. After the first read this holds a value, even when the plugin
        /// call fails.
        /// </summary>
        private bool?                             timestampSupported;
        private bool?                             supportsPatientSave;

        /// <summary>
        /// Reads the ModifiedTimeStampSupport attribute on first access and caches it. An error
        /// response, or a missing key, yields false.
        /// </summary>
        public bool AutoModifiedTimestampSupported
        {
            get
            {
                if (!this.timestampSupported.HasValue)
                {
                    // Set to false before the call, so a failed or missing attribute is cached as
                    // false and the plugin is not asked again.
                    this.timestampSupported = false;
                    ApiResponse response = this.GetPluginAttributes();
                    if (response.Error == "OK")
                    {
                        // Results is a JSON object of string values. Convert.ToBoolean accepts
                        // "True" or "False" in any letter case.
                        var attributes = JsonHelper.FromJson<Dictionary<string, string>>(response.Results);
                        if (attributes.ContainsKey("ModifiedTimeStampSupport"))
                            this.timestampSupported = Convert.ToBoolean(attributes["ModifiedTimeStampSupport"]);
                    }
                    else
                        Logger.Log($"{response.Error}", Logger.ELogLevel.Error);
                }
                return this.timestampSupported.Value;
            }
        }

        public bool SupportsPatientSave
        {
            get
            {
                // Same lazy caching as AutoModifiedTimestampSupported, but with the
                // SavePatientSupport key; each flag makes its own GetPluginAttributes call.
                if (!this.supportsPatientSave.HasValue)
                {
                    this.supportsPatientSave = false;
                    ApiResponse response = this.GetPluginAttributes();
                    if (response.Error == "OK")
                    {
                        var attributes = JsonHelper.FromJson<Dictionary<string, string>>(response.Results);
                        if (attributes.ContainsKey("SavePatientSupport"))
                            this.supportsPatientSave = Convert.ToBoolean(attributes["SavePatientSupport"]);
                    }
                    else
                        Logger.Log($"{response.Error}", Logger.ELogLevel.Error);
                }
                return this.supportsPatientSave.Value;
            }
        }


        /// <summary>
        /// Only records the type and resolves its methods; no plugin instance exists until
        /// Construct is called.
        /// </summary>
        public PluginExecutionWrapper(Type type)
        {
            instance = null;
            availableMethods = new Dictionary<string, MethodInfo>();
            wrappedType = type;

            //check for possible method overloads
            foreach (var supportedMethodKey in MethodConstants.GetAll())
            {
                // Type.GetMethod(string) finds public methods only and throws
                // AmbiguousMatchException if the name is overloaded. A name the plugin lacks
                // simply gets no entry.
                MethodInfo method = type.GetMethod(supportedMethodKey);
                if (method != null)
                    availableMethods.Add(supportedMethodKey, method);
            }
        }

        /// <summary>
        /// Should only be called once; creates the instance of 'wrappedType'
        /// </summary>
        public void Construct()
        {
            // Repeated calls keep the first instance. Activator.CreateInstance needs a public
            // parameterless constructor on the wrapped type.
            if (instance == null)
                instance = Activator.CreateInstance(wrappedType);
            if (instance == null)
                throw new InvalidOperationException("Could not create plugin instance");
        }

        /// <summary>
        /// Every public call routes here, so an unresolved name never throws. It returns the
        /// default response built below instead.
        /// </summary>
        private ApiResponse InvokeMethod(string methodName, string inputArgs)
        {
            // Returned unchanged when the plugin has no method with this name.
            ApiResponse value = new ApiResponse(string.Format("Wrapper does not support function: {0}", methodName), errorCode: 0, results: null);

            MethodInfo method;
            if (availableMethods.TryGetValue(methodName, out method))
            {
                // A null argument invokes the plugin method with no parameters; otherwise it
                // passes exactly one string. The return value is turned into a string and parsed
                // as a JSON ApiResponse. Exceptions thrown inside the plugin reach the caller
                // wrapped in TargetInvocationException.
                value = JsonHelper.FromJson<ApiResponse>(Convert.ToString(method.Invoke(instance, inputArgs != null ? new object[] { inputArgs } : new object[] { })));
            }

            return value;
        }

        /// <summary>
        /// Passes null, so the plugin's Activate method must take no parameters.
        /// </summary>
        public ApiResponse Activate()
        {
            return InvokeMethod(MethodConstants.Activate, null);
        }

        public ApiResponse GetAppointments(string inputArgs)
        {
            return InvokeMethod(MethodConstants.GetAppointments, inputArgs);
        }

        public ApiResponse GetAppointPatients(string inputArgs)
        {
            return InvokeMethod(MethodConstants.GetAppointPatients, inputArgs);
        }
        
        public ApiResponse GetConditions(string inputArgs)
        {
            return InvokeMethod(MethodConstants.GetConditions, inputArgs);
        }
        
        public ApiResponse GetDataRange(string inputArgs)
        {
            return InvokeMethod(MethodConstants.GetDataRange, inputArgs);
        }
        
        public ApiResponse GetInsurance(string inputArgs)
        {
            return InvokeMethod(MethodConstants.GetInsurance, inputArgs);
        }
        public ApiResponse GetInsured(string inputArgs)
        {
            return InvokeMethod(MethodConstants.GetInsured, inputArgs);
        }
        
        
        public ApiResponse GetPatients(string inputArgs)
        {
            return InvokeMethod(MethodConstants.GetPatients, inputArgs);
        }
        public ApiResponse GetPaymentPlans(string inputArgs)
        {
            return InvokeMethod(MethodConstants.GetPaymentPlans, inputArgs);
        }
        public ApiResponse GetPlannedServices(string inputArgs)
        {
            return InvokeMethod(MethodConstants.GetPlannedServices, inputArgs);
        }
        public ApiResponse GetPlannedServicesUnbound(string inputArgs)
        {
            return InvokeMethod(MethodConstants.GetPlannedServicesUnbound, inputArgs);
        }
        /// <summary>
        /// Looks up the plugin method named GetPractice, not GetPracticeData.
        /// </summary>
        public ApiResponse GetPracticeData(string inputArgs)
        {
            return InvokeMethod(MethodConstants.GetPractice, inputArgs);
        }
        public ApiResponse GetProviders(string inputArgs)
        {
            return InvokeMethod(MethodConstants.GetProviders, inputArgs);
        }
        public ApiResponse GetServices(string inputArgs)
        {
            return InvokeMethod(MethodConstants.GetServices, inputArgs);
        }
        public ApiResponse GetTransactions(string inputArgs)
        {
            return InvokeMethod(MethodConstants.GetTransactions, inputArgs);
        }

        public ApiResponse GetTransactPatients(string inputArgs)
        {
            return InvokeMethod(MethodConstants.GetTransactPatients, inputArgs);
        }

        public ApiResponse SaveAppointments(string inputArgs)
        {
            return InvokeMethod(MethodConstants.SaveAppointments, inputArgs);
        }

        public ApiResponse SaveOther(string inputArgs)
        {
            return InvokeMethod(MethodConstants.SaveOther, inputArgs);
        }
        public ApiResponse SavePatients(string inputArgs)
        {
            return InvokeMethod(MethodConstants.SavePatients, inputArgs);
        }

        /// <summary>
        /// Called with no argument, so the plugin method must be parameterless. Both capability
        /// properties depend on its result.
        /// </summary>
        public ApiResponse GetPluginAttributes()
        {
            return InvokeMethod(MethodConstants.GetPluginAttributes, null);
        }

        public ApiResponse GetRooms(string inputArgs)
        {
            return InvokeMethod(MethodConstants.GetRooms, inputArgs);
        }

        public ApiResponse ValidateRecords(string inputArgs)
        {
            return InvokeMethod(MethodConstants.ValidateRecords, inputArgs);
        }
        
        public ApiResponse GetPatientPayments(string inputArgs)
        {
            return InvokeMethod(MethodConstants.GetPatientPayments, inputArgs);
        }

        public ApiResponse GetPatientCharges(string inputArgs)
        {
            return InvokeMethod(MethodConstants.GetPatientCharges, inputArgs);
        }

        public ApiResponse GetAccountAging(string inputArgs)
        {
            return InvokeMethod(MethodConstants.GetAccountAging, inputArgs);
        }

        public ApiResponse GetInsurancePayments(string inputArgs)
        {
            return InvokeMethod(MethodConstants.GetInsurancePayments, inputArgs);
        }

        public ApiResponse GetStaff(string inputArgs)
        {
            return InvokeMethod(MethodConstants.GetStaff, inputArgs);
        }

        /// <summary>
        /// Looks up the plugin method named GetPatientAdjustments.
        /// </summary>
        public ApiResponse GetAdjustments(string inputArgs)
        {
            return InvokeMethod(MethodConstants.GetPatientAdjustments, inputArgs);
        }

        public ApiResponse GetClinicalNotes(string inputArgs)
        {
            return InvokeMethod(MethodConstants.GetClinicalNotes, inputArgs);
        }
    }
}
