namespace HTMLConverter
{
    /// <summary>
    /// Types of lexer's tokens
    /// </summary>
    internal enum HtmlTokenType
    {
        /// <summary>
        /// Values count up from 0, so reordering members changes their numbers.
        /// </summary>
        OpeningTagStart,
        ClosingTagStart,
        TagEnd,
        EmptyTagEnd,
        EqualSign,
        Name,
        Atom,
        Text,
        Comment,
        EOF
    }
}
