/*
 * Loads a client setting of the generic type from a settings file, or builds it from defaults and
 * saves it, then re-saves it to the same file whenever the setting raises its change event. The
 * constructor reads two app-config values, fixes the file path, makes sure an active connection
 * setting exists where one is required, subscribes to changes, takes a backup, and restores the
 * offline connection setting from the communication context. Offline connection settings, restored
 * or updated later, are accepted only when they match a stored entry by name, host and port.
 * Property setters notify only on an actual change.
 */
#nullable enable
using De.Lantavo.Common;
using De.Lantavo.Service.Interfaces.Client;
using System;
using System.Configuration;
using System.Linq;
using System.ServiceModel;


namespace De.Lantavo.Client.Common.Controllers
{
	/// <summary>
	/// The new() constraint exists because the constructor builds a throwaway instance purely to
	/// obtain its static initialization data.
	/// </summary>
	public sealed class LantavoClientSettingController<TSetting> :
		LantavoController, ILantavoClientSettingController<TSetting>
		where TSetting : LantavoClientSetting, new()
	{
		public static readonly string UseADNetworkSearchPropertyName = nameof(UseADNetworkSearch);

		private readonly string _settingFilePath;

		private readonly TSetting _clientSetting;

		private bool _isClientSettingBackedUp;

		private long _maximumReconnectIterationNumberBeforeWorkingOffline;

		private ILantavoClientConnectionSettingReadOnly? _connectionSettingForWorkingOffline;

		private bool _useADNetworkSearch;

		public TSetting ClientSetting
		{
			get
			{
				return _clientSetting;
			}
		}

		public bool IsClientSettingBackedUp
		{
			get
			{
				return _isClientSettingBackedUp;
			}
			private set 
			{
				if (_isClientSettingBackedUp != value)
				{
					_isClientSettingBackedUp = value;
					OnPropertyChanged();
				}
			}
		}

		public long MaximumReconnectIterationNumberBeforeWorkingOffline
		{
			get
			{
				return _maximumReconnectIterationNumberBeforeWorkingOffline;
			}
			private set
			{
				if (_maximumReconnectIterationNumberBeforeWorkingOffline != value)
				{
					_maximumReconnectIterationNumberBeforeWorkingOffline = value;
					OnPropertyChanged();
				}
			}
		}

		public ILantavoClientConnectionSettingReadOnly? ConnectionSettingForWorkingOffline
		{
			get
			{
				return _connectionSettingForWorkingOffline;
			}
			private set
			{
				if (_connectionSettingForWorkingOffline != value)
				{
					// The value is written to the communication context before the field changes,
					// so it is persisted before listeners are notified; the != above compares
					// interface references, not contents.
					CommunicationContext.WriteConnectionSettingForWorkingOffline(value);
					_connectionSettingForWorkingOffline = value;
					OnPropertyChanged();
				}
			}
		}

		public bool UseADNetworkSearch
		{
			get
			{
				return _useADNetworkSearch;
			}
			private set
			{
				if (_useADNetworkSearch != value)
				{
					_useADNetworkSearch = value;
					OnPropertyChanged();
				}
			}
		}

		public LantavoClientSettingController(ILantavoCommunicationContext communicationContext)
			:
			base(communicationContext)
		{
			AppSettingsReader appSettings = new AppSettingsReader();

			TSetting sampleSetting = new TSetting();
			LantavoClientSettingStaticData clientSettingStaticData = sampleSetting.GetExternalInitializationData();
			Tuple<bool, string> other = LantavoClientSetting.DetermineBasicData(appSettings, clientSettingStaticData);
			bool useSettingFileData = other.Item1;
			this._settingFilePath = other.Item2;
			// -1 is passed as the fallback value for the reconnect limit.
			this._maximumReconnectIterationNumberBeforeWorkingOffline = LantavoNewTools.ReadNonEnumValue(appSettings, "MaximumReconnectNumber", -1);
			// Unlike the other fields this goes through the property setter, so a true value
			// already raises a property-changed notification inside the constructor.
			this.UseADNetworkSearch = LantavoNewTools.ReadNonEnumValue(appSettings, "UseADNetworkDiscovery", false);
			// LoadFromFile may still yield null, which is handled by the null check below.
			if (useSettingFileData)
			{
				// This ClientSetting instance will be replaced in ctr body, if it is not loaded from settings file.
				this._clientSetting = LantavoClientSetting.LoadFromFile<TSetting>(clientSettingStaticData, this._settingFilePath);
			}
			else
			{
				LantavoTracer.TraceInfo("ClientSetting shall not be loaded from setting file '{0}'.", this._settingFilePath);

				// The null-forgiving assignment only satisfies definite assignment; the check
				// below replaces it with defaults.
				this._clientSetting = null!;
			}
			if (ClientSetting != null)
			{
				LantavoTracer.TraceInfo("ClientSetting loaded from setting file '{0}'.", this._settingFilePath);
				this._isClientSettingBackedUp = true;
			}
			else
			{
				this._clientSetting = LantavoClientSetting.CreateFromDefault<TSetting>(clientSettingStaticData);
				LantavoTracer.TraceWarning("ClientSetting created from default.");
				// The backed-up flag reflects whether the save succeeded, although the following
				// trace is written either way.
				this._isClientSettingBackedUp = LantavoClientSetting.SaveToFile(ClientSetting, this._settingFilePath);
				LantavoTracer.TraceInfo("ClientSetting saved to setting file '{0}'.", this._settingFilePath);
			}

			// Runs before the change handler is attached, so any adjustment made here is persisted
			// only by the explicit backup that follows.
			this.AdjustActiveConnectionSetting();
			ClientSetting.ClientSettingChanged += this.ClientSetting_ClientSettingChanged;

			this.BackupClientSetting();

			// Assigns the field directly rather than the property, so the value just read is not
			// written back to the communication context.
			this._connectionSettingForWorkingOffline = GetAndCheckConnectionSetting(this.CommunicationContext.ReadConnectionSettingForWorkingOffline());
			LantavoTracer.TraceInfo("ConnectionSetting for working offline: {0}", this._connectionSettingForWorkingOffline?.ToString() ?? "null");

			this.FinalizeConstructor(null, null);
		}

		public void BackupClientSetting()
		{
			// The setter raises a notification only when the save result differs from the current
			// flag.
			this.IsClientSettingBackedUp = LantavoClientSetting.SaveToFile(this.ClientSetting, this._settingFilePath);
		}

		public bool UpdateConnectionSettingForWorkingOffline(ILantavoClientConnectionSettingReadOnly? connectionSetting)
		{
			ILantavoClientConnectionSettingReadOnly? connectionSettingChecked = GetAndCheckConnectionSetting(connectionSetting);

			LantavoTracer.TraceInfo("Updating ConnectionSetting for working offline: {0}{1}",
				connectionSettingChecked?.ToString() ?? "null",
				object.ReferenceEquals(this.ConnectionSettingForWorkingOffline, connectionSettingChecked) ? " (unchanged)" : "");

			// A failed check yields null, so an invalid request clears any offline setting that
			// was set before.
			this.ConnectionSettingForWorkingOffline = connectionSettingChecked;

			// Returns false only when a non-null setting was rejected; passing null is treated as
			// a deliberate clear and returns true. Example: name "A" exists but its stored port
			// differs, so the checked value is null and the result is false.
			return connectionSetting == null || connectionSettingChecked != null;
		}

		private ILantavoClientConnectionSettingReadOnly? GetAndCheckConnectionSetting(ILantavoClientConnectionSettingReadOnly? connectionSetting)
		{
			ILantavoClientConnectionSettingReadOnly? connectionSettingChecked = null;
			if (connectionSetting != null)
			{
				// Get ConnectionSetting from ClientSetting with same name
				ILantavoClientConnectionSettingReadOnly? connectionSettingExisting = this.ClientSetting?.GetConnectionSetting(connectionSetting.DisplayName);

				if (connectionSettingExisting == null)
				{
					LantavoTracer.TraceError("ConnectionSetting not found; expected name is {0}.", connectionSetting.DisplayName);
				}
				else if (connectionSettingExisting.ServerHost != connectionSetting.ServerHost || connectionSettingExisting.ServerPort != connectionSetting.ServerPort)
				{
					LantavoTracer.TraceError("ConnectionSetting {0} has wrong server {1}:{2}; expected is {3}:{4}.",
						connectionSettingExisting.DisplayName, connectionSettingExisting.ServerHost, connectionSettingExisting.ServerPort,
						connectionSetting.ServerHost, connectionSetting.ServerPort);
				}
				else
				{
					connectionSettingChecked = connectionSettingExisting;
				}
			}
			return connectionSettingChecked;
		}

		private void AdjustActiveConnectionSetting()
		{
			if (this.ClientSetting.ActiveConnectionSetting != null)
			{
				LantavoTracer.TraceDebug("ActiveConnectionSetting set to ConnectionSetting: '{0}'.", this.ClientSetting.ActiveConnectionSetting.DisplayName);
			}
			else
			{
				LantavoTracer.TraceInfo("ActiveConnectionSetting not set.");

				// When null is not allowed, the fallback order is the entry named "Localhost",
				// then the first entry in the list; if neither exists the active setting stays
				// null.
				if (!this.ClientSetting.ActiveConnectionSettingNullAllowed)
				{
					string displayName = "Localhost";

					LantavoTracer.TraceDebug("Trying to set ActiveConnectionSetting to default ConnectionSetting: '{0}'.", displayName);
					this.ClientSetting.SetActiveConnectionSetting(displayName);
					if (this.ClientSetting.ActiveConnectionSetting != null)
					{
						LantavoTracer.TraceDebug("ActiveConnectionSetting set to default ConnectionSetting: '{0}'.", displayName);
					}
					else
					{
						LantavoTracer.TraceDebug("ConnectionSetting with name '{0}' not found.", displayName);

						if (this.ClientSetting.ConnectionSettings != null && this.ClientSetting.ConnectionSettings.Any())
						{
							displayName = this.ClientSetting.ConnectionSettings.First().DisplayName;

							LantavoTracer.TraceDebug("Trying to set ActiveConnectionSetting to first ConnectionSetting: '{0}'.", displayName);
							this.ClientSetting.SetActiveConnectionSetting(displayName);
							if (this.ClientSetting.ActiveConnectionSetting != null)
							{
								LantavoTracer.TraceDebug("ActiveConnectionSetting set to first ConnectionSetting: '{0}'.", displayName);
							}
							else
							{
								LantavoTracer.TraceThisCannotHappen("Using first ConnectionSetting as ActiveConnectionSetting failed.");
							}
						}
						else
						{
							LantavoTracer.TraceDebug("No ConnectionSettings to use.");
						}
					}
				}
			}
		}

		void ClientSetting_ClientSettingChanged(object? sender, EventArgs e)
		{
			// Exceptions are logged and swallowed so a failed save does not propagate to whatever
			// code raised the change event.
			try
			{
				this.BackupClientSetting();
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}
	}
}
