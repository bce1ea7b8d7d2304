/*
 * Checks that a UILocalize label takes its text from the localization table, that Localize formats
 * arguments and passes unknown keys through, and that changing the language notifies listeners and
 * rewrites labels.
 */
using UnityEngine;
using ValedoHome;
using Xunit;
using static Valedo.Tests.Game.GameScene;

namespace Valedo.Tests.Game
{
	[Collection("EngineHost")]
	public class LocalizationTests : System.IDisposable
	{
		public LocalizationTests() { EngineHost.Reset(); }
		public void Dispose() { Localization.CurrentLanguage = ValedoLanguage.English; EngineHost.Reset(); }

		class LanguageListener : MonoBehaviour
		{
			public ValedoLanguage m_heard = ValedoLanguage.English;
			private void OnLocalize(ValedoLanguage language) { m_heard = language; }
		}

		[Fact]
		public void LabelShowsTheTablesTextAndRefreshesOnLanguageChange()
		{
			UILabel label = Object("Label").AddComponent<UILabel>();
			label.gameObject.AddComponent<UILocalize>().key = "HIGHSCORE";
			LanguageListener listener = Object("Listener").AddComponent<LanguageListener>();
			// One frame lets the label and its UILocalize start before the text is read.
			Frames(1);
			Assert.Equal("Highscore", label.text);
			Assert.Equal("12 m", Localization.Localize("METERS_SHORT", 12));
			// An unknown key comes back unchanged.
			Assert.Equal("NO_SUCH_KEY", Localization.Localize("NO_SUCH_KEY"));

			// Overwriting the text first shows that the language change writes the label again,
			// rather than leaving it as it was.
			label.text = "stale";
			Localization.CurrentLanguage = ValedoLanguage.German;
			Assert.Equal(ValedoLanguage.German, listener.m_heard);
			Assert.Equal("Highscore", label.text);	// no German column: English stands in
		}
	}
}
