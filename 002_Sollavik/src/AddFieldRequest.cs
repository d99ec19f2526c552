using System;
using Sollavik.Models;

namespace Sollavik
{
    /// <summary>
    /// The designer canvas asks for a new field of this kind where the user clicked (millimetres
    /// from the label's top-left corner).
    /// </summary>
    public class AddFieldRequest : EventArgs
    {
        public FieldType Kind { get; set; }
        public double XMm { get; set; }
        public double YMm { get; set; }
    }
}
