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
	readonly CustomTitleRetreiver __customTitleRetreiver;
	readonly JumpListRecentFileRetriever __jumpListRecentFileRetriever;
	readonly IDisposable __isEnabledSubscription;

	public CustomTitlePlugin(GlobalAppSettings appSettings, JumpListRecentFileRetriever jumpListRecentFileRetriever, CustomTitleRetreiver customTitleRetreiver)
	{
		__jumpListRecentFileRetriever = jumpListRecentFileRetriever;

		__isEnabledSubscription = appSettings.SafeSubscribe(__OnSettingsChange);
		IGlobalAppSettingsSnapshot appSettingsSnapshot = appSettings.GetSnapshot();

		__OnSettingsChange(appSettingsSnapshot);

		__customTitleRetreiver = customTitleRetreiver;

		__MoveOldRules(Path.Combine(appSettingsSnapshot.DataDir(), "CustomTitleRules\\__AppDefaultRules.json"), __customTitleRetreiver.GetLocalRulesFilePath());
		__EnsureDefaultRulesFileExists(__customTitleRetreiver.GetLocalRulesFilePath());
	}

	void __OnSettingsChange(IGlobalAppSettingsSnapshot appSettings)
	{
		bool isEnabled = appSettings.Get<bool?>(Resources.IsEnabledSettingKey) ?? false;
		__jumpListRecentFileRetriever.SetIsEnabled(isEnabled);
	}

	void __MoveOldRules(string oldPath, string newPath)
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
				__EnsureDirectoryExists(newPath);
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

	void __EnsureDefaultRulesFileExists(string defaultRulesFilePath)
	{
		try
		{
			if (!File.Exists(defaultRulesFilePath))
			{
				__EnsureDirectoryExists(defaultRulesFilePath);
				File.WriteAllText(defaultRulesFilePath, Resource.DefaultMessage);
				ApplicationLog.WriteInfo(StringResources.GetString(9651), defaultRulesFilePath);
			}
		}
		catch (Exception ex)
		{
			ApplicationLog.WriteError(ex);
		}
	}

	static void __EnsureDirectoryExists(string filePath)
	{
		string? directoryPath = Path.GetDirectoryName(filePath);
		if (directoryPath is not null && !Directory.Exists(directoryPath))
		{
			Directory.CreateDirectory(directoryPath);
		}
	}

	public void Dispose()
	{
		__isEnabledSubscription.Dispose();
		__customTitleRetreiver.Dispose();
	}
}
