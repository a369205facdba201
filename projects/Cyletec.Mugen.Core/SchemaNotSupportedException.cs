namespace Cyletec.Mugen
{
    /// <summary>
    /// Represents errors that occurs when a schema is not supported.
    /// </summary>
    public class SchemaNotSupportedException : MugenException
    {
        /// <summary>
        /// There is no schema property, so only the message can name the unsupported schema.
        /// </summary>
        public SchemaNotSupportedException(string info) : base(info) { }

        public SchemaNotSupportedException(string info, System.Exception inner_exception) : base(info, inner_exception) { }
    }
}
