namespace MusicGameTest
{
    /// <summary>
    /// The game modes. MultipleChoiceMode never sets its difficulty, so MULTIPLE_CHOICE must stay first.
    /// </summary>
    public enum Difficulty
    {
        MULTIPLE_CHOICE,
        KEY_ENTRY
    }
}
