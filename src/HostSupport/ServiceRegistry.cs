/*
 * Holds three process-wide service references that Init stores and the getters hand out. Before
 * Init, each getter throws with the current stack trace. After Kill, each getter returns null
 * instead, so callers that may run after shutdown must handle null. Init also passes the app
 * services to two other static initializers.
 */
using CellReferences;
using JalbeVex.Common.Services;
using System;
using TextBoxBehaviors;

namespace HostSupport
{
	internal static class ServiceRegistry
	{
		private static IAppServices appServices;

		private static ILoggerService logger;

		private static IDataAccess dataAccess;

		/// <summary>
		/// Once set, a null field makes its getter return null instead of throwing. Init never
		/// resets this flag.
		/// </summary>
		private static bool killed;

		public static void Kill()
		{
			ServiceRegistry.killed = true;
			ServiceRegistry.appServices = null;
			ServiceRegistry.logger = null;
			ServiceRegistry.dataAccess = null;
		}

		public static IAppServices GetAppServices()
		{
			if (ServiceRegistry.appServices == null)
			{
				if (ServiceRegistry.killed)
				{
					return null;
				}
				throw new Exception("Init() has not been called. Stacktrace: " + new System.Diagnostics.StackTrace().ToString());
			}
			return ServiceRegistry.appServices;
		}

		public static ILoggerService GetLogger()
		{
			if (ServiceRegistry.logger == null)
			{
				if (ServiceRegistry.killed)
				{
					return null;
				}
				throw new Exception("Init() has not been called. Stacktrace: " + new System.Diagnostics.StackTrace().ToString());
			}
			return ServiceRegistry.logger;
		}

		public static IDataAccess GetDataAccess()
		{
			if (ServiceRegistry.dataAccess == null)
			{
				if (ServiceRegistry.killed)
				{
					return null;
				}
				throw new Exception("Init() has not been called. Stacktrace: " + new System.Diagnostics.StackTrace().ToString());
			}
			return ServiceRegistry.dataAccess;
		}

		public static void Init(IAppServices appServicesValue, ILoggerService loggerValue, IDataAccess dataAccessValue)
		{
			// The fields are stored before the two calls below, which receive the stored app
			// services. Null arguments are kept as given, so the matching getter will throw or
			// return null later.
			ServiceRegistry.logger = loggerValue;
			ServiceRegistry.appServices = appServicesValue;
			ServiceRegistry.dataAccess = dataAccessValue;
			ColumnNames.Init(ServiceRegistry.appServices);
			SessionBootstrap.Init(ServiceRegistry.appServices);
		}
	}
}
