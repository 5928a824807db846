/*
 * Supplies glyph strings and string-table keys for the login, start, profile and region screens.
 * Every value is a virtual property, so a subclass can replace any of them and be reached through
 * the static Instance.
 */
using Microsoft.Maui.Controls;

namespace FenvaTix.App.Base.Managers;

public class AppConfigManager
{
	/// <summary>
	/// This has no initializer, so it stays null until some code assigns it. Readers must not use
	/// it before then.
	/// </summary>
	public static AppConfigManager Instance { get; set; }

	public virtual string LoginEmailGlyph => "\uF0E0";

	public virtual string LoginEmailPlaceholder => "DC3_Common_Email";

	public virtual string LoginInvalidErrorKey => "DC3_Login_Error_Invalid";

	public virtual string StartTestSubTitleKey => "DC3_Start_Test_SubTitle";

	public virtual string StartTestSubTitleRegionsKey => "DC3_Start_Test_SubTitle_Regions";

	public virtual string StartListSubTitleKey => "DC3_Start_List_SubTitle";

	public virtual string ProfileRegionKey => "DC3_Profile_Region";

	public virtual string ProfileRegionDownloadButtonTitleKey => "DC3_Region_Download";

	public virtual string ProfileRegionDownloadButtonSizeTitleKey => "DC3_Region_Download_Size";

	public virtual string RegionTitleKey => "DC3_Region_Title";

	public virtual string RegionMessageKey => "DC3_Region_Message";

	public virtual string LinkRowGlyph => "\uF061";

	public virtual string LinkRowGlyphRtl => "\uF060";
	
}
