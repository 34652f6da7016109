/*
 * Holds the program's per-user settings on top of ApplicationSettingsBase. Each property reads and
 * writes the stored value under a key equal to its own name, casting the stored object to the
 * property's type. The settings system fills a value from its DefaultSettingValue string until the
 * user's saved value replaces it. All access goes through the single shared Default instance.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;

namespace Valvilio.Properties
{
	internal sealed partial class Settings : ApplicationSettingsBase
	{
		/// <summary>
		/// Synchronized wraps the instance so calls from several threads are serialized. Default
		/// always hands out this same object, so a change made through it is seen by every reader.
		/// </summary>
		static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());
		public static Settings Default { get { return defaultInstance; } }

		/// <summary>
		/// NED is the only property here without a DefaultSettingValue.
		/// </summary>
		[UserScopedSetting]
		public StringCollection NED { get { return (StringCollection)this["NED"]; } set { this["NED"] = value; } }
		/// <summary>
		/// The settings system converts this default string to a DateTime, giving
		/// DateTime.MinValue.
		/// </summary>
		[UserScopedSetting, DefaultSettingValue("0001-01-01T00:00:00")]
		public DateTime VRRequestTimestamp { get { return (DateTime)this["VRRequestTimestamp"]; } set { this["VRRequestTimestamp"] = value; } }
		/// <summary>
		/// Each default string is converted to a bool, for example "False" gives false. A value set
		/// through a setter stays in memory only, and is written for the user only when Save is
		/// called on the settings.
		/// </summary>
		[UserScopedSetting, DefaultSettingValue("False")]
		public bool MouseInverted { get { return (bool)this["MouseInverted"]; } set { this["MouseInverted"] = value; } }
		[UserScopedSetting, DefaultSettingValue("True")]
		public bool AllowCutscenes { get { return (bool)this["AllowCutscenes"]; } set { this["AllowCutscenes"] = value; } }
		[UserScopedSetting, DefaultSettingValue("True")]
		public bool AllowMusic { get { return (bool)this["AllowMusic"]; } set { this["AllowMusic"] = value; } }
		[UserScopedSetting, DefaultSettingValue("True")]
		public bool VSync { get { return (bool)this["VSync"]; } set { this["VSync"] = value; } }
		[UserScopedSetting, DefaultSettingValue("False")]
		public bool HintBubbles { get { return (bool)this["HintBubbles"]; } set { this["HintBubbles"] = value; } }
		[UserScopedSetting, DefaultSettingValue("False")]
		public bool Tutorial { get { return (bool)this["Tutorial"]; } set { this["Tutorial"] = value; } }
		[UserScopedSetting, DefaultSettingValue("False")]
		public bool DumbAI { get { return (bool)this["DumbAI"]; } set { this["DumbAI"] = value; } }
		[UserScopedSetting, DefaultSettingValue("False")]
		public bool Invulnerability { get { return (bool)this["Invulnerability"]; } set { this["Invulnerability"] = value; } }
		[UserScopedSetting, DefaultSettingValue("False")]
		public bool Gibbing { get { return (bool)this["Gibbing"]; } set { this["Gibbing"] = value; } }
		[UserScopedSetting, DefaultSettingValue("False")]
		public bool DKMode { get { return (bool)this["DKMode"]; } set { this["DKMode"] = value; } }
		[UserScopedSetting, DefaultSettingValue("False")]
		public bool CSpawnActors { get { return (bool)this["CSpawnActors"]; } set { this["CSpawnActors"] = value; } }
		[UserScopedSetting, DefaultSettingValue("False")]
		public bool SloMoCam { get { return (bool)this["SloMoCam"]; } set { this["SloMoCam"] = value; } }
		[UserScopedSetting, DefaultSettingValue("False")]
		public bool AutoBadass { get { return (bool)this["AutoBadass"]; } set { this["AutoBadass"] = value; } }
		// The level LoadLevel last loaded, for -lastlevel and the Last Level button.
		[UserScopedSetting, DefaultSettingValue("")]
		public string LastLevelGOB { get { return (string)this["LastLevelGOB"]; } set { this["LastLevelGOB"] = value; } }
		[UserScopedSetting, DefaultSettingValue("")]
		public string LastLevelJKL { get { return (string)this["LastLevelJKL"]; } set { this["LastLevelJKL"] = value; } }
		/// <summary>
		/// The getter casts the stored object straight to int, so the stored value must already be
		/// an int for the cast to succeed.
		/// </summary>
		[UserScopedSetting, DefaultSettingValue("1")]
		public int LastLevelEpisodeType { get { return (int)this["LastLevelEpisodeType"]; } set { this["LastLevelEpisodeType"] = value; } }
		[UserScopedSetting, DefaultSettingValue("0")]
		public int LastGameType { get { return (int)this["LastGameType"]; } set { this["LastGameType"] = value; } }
	}
}
