/*
 * XML-serializable message types for progress reports: a Log root holds a Progress with an integer
 * value and status text, plus an Error only when a message is given. The parameterless
 * constructors let XmlSerializer create instances during deserialization.
 */
namespace Cyletec.NDI.Plugins.NX.InitializeSDEV
{
    using System;
    using System.Xml.Serialization;

    [Serializable]
    [XmlRoot("Progress")]
    public class Progress
    {
        [XmlElement]
        public int Value { get; set; }

        [XmlElement]
        public string Status { get; set; }
    }

    [Serializable]
    [XmlRoot("InitializeSdevLog")]
    public class Log
    {
        public Log()
        {
        }

        public Log(int value, string status, string errorMessage)
        {
            this.Progress = new Progress();
            this.Progress.Value = value;
            this.Progress.Status = status;
            // A null message leaves Error null, and XmlSerializer then writes no Error element.
            if (errorMessage != null)
            {
                this.Error = new Error(errorMessage);
            }
        }

        [XmlElement]
        public Progress Progress { get; set; }

        [XmlElement]
        public Error Error { get; set; }
    }

    [Serializable]
    [XmlRoot("Error")]
    public class Error
    {
        public Error()
        {
        }

        public Error(string message)
        {
            this.Message = message;
        }

        [XmlElement]
        public string Message
        { get; set; }
    }
}
