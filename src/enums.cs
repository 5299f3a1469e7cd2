/*
 * Shared types in three namespaces. Under HMI are touch actions, version and discovery enums, and
 * a discovery-complete event signature. Under HMI.Layouts are alignment enums, and under HMI.Core
 * are the IValue contract and the reference-kind enums. IValue lets a value be read or written as
 * string, int, long, float, double or bool, changed by arithmetic or toggling, and compared with
 * another IValue.
 */
using System;

namespace HMI
{
    public enum TouchEventAction
    {
        None = 0,

        Down = 1,
        Up = 2,
        Move = 3
    }

    public enum VersionCompatibility
    {
        Compatible,
        IncompatibleOlderVersion,
        UpdatedVersionRequired
    }

    /// <summary>
    /// Bit flags that combine with |; for example REMOTEVIEWER | REMOTEVIEWERTHUMB is 0x5.
    /// ALL_SERVICES sets the low 16 bits and so contains all three services.
    /// </summary>
    [Flags]
    public enum DiscoverableServices
    {
        REMOTEVIEWER = 0x1,
        TABLETTARGET = 0x2,
        REMOTEVIEWERTHUMB = 0x4,
        ALL_SERVICES = 0xFFFF
    }

    public delegate void DiscoveryCompleteHandler(object sender, DiscoveryCompleteEventArgs e);

    /// <summary>
    /// Declares no members, so handlers receive nothing beyond EventArgs.
    /// </summary>
    public class DiscoveryCompleteEventArgs : EventArgs
    {
    }

    public enum DiscoveryState
    {
        NETWORK_UNAVAILABLE = 0,
        NETWORK_FAILURE = 1,
        DISCOVERY_COMPLETE = 2
    }
}

namespace HMI.Layouts
{
    public enum VertAlign
    {
        Top,
        Middle,
        Bottom
    }

    public enum HorizAlign
    {
        Left,
        Center,
        Right
    }

    public enum HorizPosition
    {
        Left,
        Right
    }

    public enum VertPositionAB
    {
        Above,
        Below
    }

    public enum CircularVertAlign
    {
        Outer,
        Center,
        Inner
    }
}

namespace HMI.Core
{
    public interface IValue
    {
        string ValueAsString(bool localized = false);
        int ValueAsInt();
        long ValueAsLong();
        float ValueAsFloat();
        double ValueAsDouble();
        bool ValueAsBool();
        void SetStringValue(string newValue);
        void SetIntValue(int newValue);
        void SetLongValue(long newValue);
        void SetFloatValue(float newValue);
        void SetDoubleValue(double newValue);
        void SetBoolValue(bool newValue);
        void SetValue(IValue otherValue);
        void Increment();
        void Decrement();
        void AddInt(int amount);
        void AddLong(long amount);
        void AddFloat(float amount);
        void AddDouble(double amount);
        void Add(IValue operand);
        void Subtract(IValue operand);
        void Multiply(IValue operand);
        void SetTrue();
        void SetFalse();
        void Toggle();
        bool IsEqualTo(IValue newValue);
        bool IsNotEqualTo(IValue newValue);
        bool IsGreaterThan(IValue newValue);
        bool IsGreaterThanOrEqualTo(IValue newValue);
        bool IsLessThan(IValue newValue);
        bool IsLessThanOrEqualTo(IValue newValue);
        bool IsUnreliable { get; set; }
        bool HasBeenSet { get; set; }
    }

    public enum CoreValueRefType
    {
        InvalidRef,

        ProjectRef,
        PanelRef,
        PartRef,
        ParentRef,
        LocalVarRef,
        RemoteVarRef,
        UnevaluatedRef,
        NotASetRef
    }

    /// <summary>
    /// The five members match the first five of CoreValueRefType by name and value, 0 to 4, so a
    /// cast between them keeps those. The other value kinds have no counterpart here.
    /// </summary>
    public enum CoreObjectRefType
    {
        InvalidRef,

        ProjectRef,
        PanelRef,
        PartRef,
        ParentRef,
    }
}
