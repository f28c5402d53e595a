/*
 * Links an app setting to the jump-list retriever and prepares the local rules file at startup.
 * The constructor subscribes to setting changes, applies the current snapshot at once, then moves
 * a rules file from the old data-directory location and writes default content if no file exists.
 * Dispose ends the subscription and disposes the title retriever.
 */
using System;
using System.IO;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.Plugins;
using Plugins.CustomTitle.Properties;

namespace Plugins.CustomTitle;

[Plugin]
public class CustomTitlePlugin : IDisposable
{
	readonly CustomTitleRetreiver _customTitleRetreiver;
	readonly JumpListRecentFileRetriever _jumpListRecentFileRetriever;
	readonly IDisposable _isEnabledSubscription;

	public CustomTitlePlugin(GlobalAppSettings appSettings, JumpListRecentFileRetriever jumpListRecentFileRetriever, CustomTitleRetreiver customTitleRetreiver)
	{
		_jumpListRecentFileRetriever = jumpListRecentFileRetriever;

		_isEnabledSubscription = appSettings.SafeSubscribe(OnSettingsChange);
		IGlobalAppSettingsSnapshot appSettingsSnapshot = appSettings.GetSnapshot();

		// Applies the current value right away so the retriever's enabled state is set without
		// waiting for a change.
		OnSettingsChange(appSettingsSnapshot);

		_customTitleRetreiver = customTitleRetreiver;

		// Migration runs before the default check, so a user's old rules file is moved in before
		// default content could be written there.
		MoveOldRules(Path.Combine(appSettingsSnapshot.DataDir(), "CustomTitleRules\\__AppDefaultRules.json"), _customTitleRetreiver.GetLocalRulesFilePath());
		EnsureDefaultRulesFileExists(_customTitleRetreiver.GetLocalRulesFilePath());
	}

	void OnSettingsChange(IGlobalAppSettingsSnapshot appSettings)
	{
		// A missing or null setting counts as disabled.
		bool isEnabled = appSettings.Get<bool?>(Resources.IsEnabledSettingKey) ?? false;
		_jumpListRecentFileRetriever.SetIsEnabled(isEnabled);
	}

	/// <summary>
	/// Old content is moved only when it differs from the default and the new file is absent or
	/// still default; an edited new file is never replaced. Errors are logged so startup continues.
	/// </summary>
	void MoveOldRules(string oldPath, string newPath)
	{
		try
		{
			if (!File.Exists(oldPath))
			{
				return;
			}

			if (File.ReadAllText(oldPath) == Resource.DefaultMessage)
			{
				File.Delete(oldPath);
				return;
			}

			if (!File.Exists(newPath))
			{
				EnsureDirectoryExists(newPath);
				File.Move(oldPath, newPath);
				return;
			}

			if (File.ReadAllText(newPath) == Resource.DefaultMessage)
			{
				File.Delete(newPath);
				File.Move(oldPath, newPath);
			}
		}
		catch (Exception ex)
		{
			ApplicationLog.WriteError(ex);
		}
	}

	/// <summary>
	/// Never overwrites an existing file, so user edits survive restarts.
	/// </summary>
	void EnsureDefaultRulesFileExists(string defaultRulesFilePath)
	{
		try
		{
			if (!File.Exists(defaultRulesFilePath))
			{
				EnsureDirectoryExists(defaultRulesFilePath);
				File.WriteAllText(defaultRulesFilePath, Resource.DefaultMessage);
				ApplicationLog.WriteInfo(StringResources.GetString(9651), defaultRulesFilePath);
			}
		}
		catch (Exception ex)
		{
			ApplicationLog.WriteError(ex);
		}
	}

	static void EnsureDirectoryExists(string filePath)
	{
		// A root path yields null, which is skipped.
		string? directoryPath = Path.GetDirectoryName(filePath);
		if (directoryPath is not null && !Directory.Exists(directoryPath))
		{
			Directory.CreateDirectory(directoryPath);
		}
	}

	public void Dispose()
	{
		_isEnabledSubscription.Dispose();
		_customTitleRetreiver.Dispose();
	}
}
