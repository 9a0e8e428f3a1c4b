namespace FriendsCardBar.Logic
{
    /// <summary>One kill feed line and how to turn it into text.</summary>
    public sealed class KillLine
    {
        public DeathKind Kind;
        public int Phrase;
        public int PhraseId;
        public string Card;
        public string Template;

        public string Format(string victim, string killer)
        {
            // A missing victim, killer or card prints as "?".
            return Template.Replace("{victim}", victim ?? "?")
                           .Replace("{killer}", killer ?? "?")
                           .Replace("{card}", Card ?? "?");
        }
    }
}
