/*
 * Holds one validation message whose Type is a free string; the log window's filter matches it
 * against "INFO" and "WARNING". The three-argument constructor leaves Address and Node null, and
 * the five-argument one sets all five properties.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace CommonModule.XMLErrorMessages
{
    public class XMLValidatorMessage
    {
        public string Type { get; set; }
        public string Module { get; set; }
        public string Message { get; set; }
        public string Address { get; set; }
        public string Node { get; set; }

        public XMLValidatorMessage(string type, string module, string message)
        {
            Type = type;
            Module = module;
            Message = message;
        }

        public XMLValidatorMessage(string type, string module, string address, string node, string message)
        {
            Type = type;
            Module = module;
            Message = message;
            Address = address;
            Node = node;
        }
    }
}
