/*
 * A confirm window that also labels itself with the build version, with its parts joined by dots.
 */
using TMPro;

public class DisconnectWindow : UIConfirmWindowControl
{
	public TextMeshProUGUI textBuildVersion;

	public override void Initialize()
	{
		base.Initialize();
		textBuildVersion.text = "Build: " + string.Join(".", DataManager.BUILD_VERSION);
	}
}
