namespace Cyletec.Zarf.v1
{

    using System.Text;


    using Cyletec.Zarf.v1.Resources;


    /// <summary>
    /// This class defines the class that contains information about a problem that needs to be addressed or brought to the attention of other grading machinery.
    /// It's a bit like an exception, but doesn't require you to unwind your call stack quite as severely.
    /// </summary>
    public sealed class Problem
    {
        /// <summary>
        /// Packs both enums into one value: the kind takes the top 8 bits and the error code takes
        /// the low 24 bits.
        /// </summary>
        private uint _code;

        /// <summary>
        /// Bits outside each field's mask are dropped silently, so an error code above 0xFFFFFF, or
        /// a kind with low bits set, loses information.
        /// </summary>
        private static uint _packEnums(ImpedimentKind ik, ErrorCode ec)
        {
            // Example: ec 0x12345678 keeps only 0x345678, and ik 0x03000000 keeps 0x03000000,
            // giving 0x03345678.
            int right = ((int)ec) & 0x00FFFFFF;
            uint left = (uint)ik & 0xFF000000u;

            return (uint)right | left;
        }

        private static ImpedimentKind _unpackImpedimentKind(uint val)
        {
            // This only works when ImpedimentKind values sit in the top byte; a member defined
            // below bit 24 would always read back as zero.
            return (ImpedimentKind)(val & 0xFF000000u);
        }

        private static ErrorCode _unpackErrorCode(uint val)
        {
            return (ErrorCode)(val & 0x00FFFFFFu);
        }

        /// <summary>
        /// Describes the severity of the problem as it interrupts develope's process.
        /// </summary>
        public ImpedimentKind ImpedimentKind
        {
            get
            {
                // Derived from the packed code on every read, so there is no separate field that
                // could drift out of step.
                return _unpackImpedimentKind(_code);
            }

            set
            {
                // Reads the current code first so that setting the kind keeps the error code
                // already stored.
                var ec = this.ErrorCode;

                _code = _packEnums(value, ec);
            }
        }

        /// <summary>
        /// Describes the nature of the problem as it's tied to expected processes.
        /// </summary>
        public ErrorCode ErrorCode
        {
            get
            {
                return _unpackErrorCode(_code);
            }

            set
            {
                // Keeps the stored kind while replacing only the error code bits.
                var ik = this.ImpedimentKind;

                _code = _packEnums(ik, value);
            }
        }

        /// <summary>
        /// Provides a description of the problem.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Default ctor.
        /// </summary>
        public Problem(ErrorCode ec, ImpedimentKind ik, string descr)
        {
            _code = _packEnums(ik, ec);

            this.Description = descr;
        }

        /// <summary>
        /// Provides a more advanced way to create a problem which uses string.Format to generate the problem description from the &quot;<paramref name="items"/>&quot;.
        /// </summary>
        public Problem(ErrorCode ec, ImpedimentKind ik, string format_string, params object[] items)
        {
            _code = _packEnums(ik, ec);

            StringBuilder sb = new StringBuilder();

            // Throws FormatException when the placeholders in format_string need more items than
            // were passed.
            sb.AppendFormat(format_string, items);

            this.Description = sb.ToString();

            // Clearing here only resets the local builder, which is discarded anyway; Description
            // has already taken its own string.
            sb.Clear();
        }

        /// <summary>
        /// Default ctor.
        /// </summary>
        public Problem(ErrorCode ec, string descr)
        {
            // The overloads without a kind default to a recoverable problem in the current
            // component.
            const ImpedimentKind const_ik = ImpedimentKind.RecoverableViolation | ImpedimentKind.CurrentComponentProblem;

            _code = _packEnums(const_ik, ec);

            this.Description = descr;
        }

        /// <summary>
        /// Provides a more advanced way to create a problem which uses string.Format to generate the problem description from the &quot;<paramref name="items"/>&quot;.
        /// </summary>
        public Problem(ErrorCode ec, string format_string, params object[] items)
        {
            const ImpedimentKind const_ik = ImpedimentKind.RecoverableViolation | ImpedimentKind.CurrentComponentProblem;
            _code = _packEnums(const_ik, ec);

            StringBuilder sb = new StringBuilder();

            sb.AppendFormat(format_string, items);

            this.Description = sb.ToString();

            sb.Clear();
        }

        /// <summary>
        /// Provides a common Problem for when you can't be sure if you built a non-null object so that we can be 
        /// more consistent about the "null object" problems that people face in ZARF.
        /// </summary>
        public static Problem NullObjProblem { get { return s_null_obj_prob; } }

        /// <summary>
        /// A single shared instance, so any caller that changes its properties changes them for
        /// every later user of NullObjProblem.
        /// </summary>
        private static Problem s_null_obj_prob = new Problem(ErrorCode.ObjectWasNull, Messages.ObjectWasNull);
    }
}
