/*
 * Opens the options screen from the main menu and checks that the Sound and Language buttons
 * change the labels, the sound level and the button color.
 */
using System.Linq;
using Dordevel;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class OptionsTests : GameTest
{
    [Fact]
    public void SwitchingTheSoundAndTheLanguageChangesTheLabels()
    {
        // Fixes the language and sound level first, as both persist between tests in the same
        // process.
        Localizator.SetLanguage("English");
        SoundManager.SetSoundLevel(1f);
        Commands.Execute("click Options");
        Assert.Equal("Sound on", Label("Sound"));

        Commands.Execute("click Sound");
        Assert.Equal("Sound off", Label("Sound"));
        Assert.Equal(0f, SoundManager.GetSoundLevel());
        // Sound off turns the button's image gray.
        Assert.Equal(Color.gray, Commands.Find<Image>("Sound").Single().color);

        // One click on Language shows Spanish labels and the next one English again.
        Commands.Execute("click Language");
        Assert.Equal("Sonido: no", Label("Sound"));
        Assert.Equal("Opciones", Commands.Find<Text>("Title").Single().text);
        Commands.Execute("click Language");
        Assert.Equal("Options", Commands.Find<Text>("Title").Single().text);
        Commands.Execute("click Sound");
        Assert.Equal("Sound on", Label("Sound"));
    }

    private static string Label(string button) => Commands.Find<Button>(button).Single().GetComponentInChildren<Text>().text;
}
