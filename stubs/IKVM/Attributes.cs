// Stand-in for IKVM.Attributes: the metadata attributes the IKVM compiler puts on converted Java code, kept as plain attributes.
namespace IKVM.Attributes
{
    using System;

    [Flags]
    public enum Modifiers { Public = 0x0001, Private = 0x0002, Static = 0x0008, Final = 0x0010, Bridge = 0x0040, Synthetic = 0x1000 }

    [Flags]
    public enum HideFromJavaFlags { Reflection = 1, StackWalk = 2, StackTrace = 4 }

    public sealed class LineNumberTableAttribute : Attribute
    {
        /// <summary>
        /// Both constructors ignore their argument, unlike IKVM, whose attribute keeps the line
        /// data to report source line numbers in stack traces.
        /// </summary>
        public LineNumberTableAttribute(byte[] table) { }
        public LineNumberTableAttribute(ushort line) { }
    }

    public sealed class ThrowsAttribute : Attribute { public ThrowsAttribute(string[] classes) { } }

    public sealed class SignatureAttribute : Attribute { public SignatureAttribute(string signature) { } }

    public sealed class ModifiersAttribute : Attribute { public ModifiersAttribute(Modifiers modifiers) { } }

    public sealed class HideFromJavaAttribute : Attribute { public HideFromJavaAttribute(HideFromJavaFlags flags) { } }

    public sealed class ImplementsAttribute : Attribute { public ImplementsAttribute(string[] interfaces) { } }

    public sealed class EnclosingMethodAttribute : Attribute { public EnclosingMethodAttribute(string className, string methodName, string signature) { } }
}
