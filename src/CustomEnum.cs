/*
 * Serializable wrapper around one value of T. It has explicit conversions in both directions and
 * equality by contained value. IConvertible is implemented by delegating to the value when it
 * implements IConvertible. Otherwise each To method returns a fallback: zero, false,
 * char.MinValue, a default DateTime, or null for the string and object conversions, and
 * GetTypeCode reports Empty.
 */
using System;
using Sirenix.OdinInspector;

[Serializable, HideReferenceObjectPicker]
public class CustomEnum<T> : IConvertible
{
  public T Value;

  public CustomEnum()
  {
  }

  public CustomEnum(T _value)
  {
    Value = _value;
  }

  /// <summary>
  /// A null wrapper converts to default(T) instead of throwing.
  /// </summary>
  public static explicit operator T(CustomEnum<T> _value)
  {
    return _value != null ? _value.Value : default(T);
  }

  /// <summary>
  /// Always allocates a new wrapper, even for a null or default value.
  /// </summary>
  public static explicit operator CustomEnum<T>(T _value)
  {
    return new CustomEnum<T> {Value = _value};
  }

  /// <summary>
  /// Two null wrappers are equal, and a null wrapper never equals a non-null one, even when that
  /// one holds default(T). Otherwise the values are compared with object.Equals, so two wrappers
  /// each holding 3 are equal.
  /// </summary>
  public static bool operator ==(CustomEnum<T> _l, CustomEnum<T> _r)
  {
    if ((object) _l == (object) _r)
      return true;
    if ((object) _l == null || (object) _r == null)
      return false;
    return object.Equals(_l.Value, _r.Value);
  }

  public static bool operator !=(CustomEnum<T> _l, CustomEnum<T> _r)
  {
    return !(_l == _r);
  }

  public override string ToString()
  {
    // A null value prints as the text "null".
    return Value != null ? Value.ToString() : "null";
  }

  /// <summary>
  /// A non-wrapper argument falls back to reference equality, so a wrapper never equals a raw T
  /// value through this method.
  /// </summary>
  public override bool Equals(object obj)
  {
    if (obj is CustomEnum<T>)
      return this == (CustomEnum<T>) obj;
    return base.Equals(obj);
  }

  public override int GetHashCode()
  {
    // The hash comes from the wrapper's identity, not from Value.
    return base.GetHashCode();
  }

  public TypeCode GetTypeCode()
  {
    IConvertible convertible = Value as IConvertible;
    return convertible != null ? convertible.GetTypeCode() : TypeCode.Empty;
  }

  public bool ToBoolean(IFormatProvider provider)
  {
    IConvertible convertible = Value as IConvertible;
    return convertible != null && convertible.ToBoolean(provider);
  }

  public byte ToByte(IFormatProvider provider)
  {
    IConvertible convertible = Value as IConvertible;
    return convertible != null ? convertible.ToByte(provider) : (byte) 0;
  }

  public char ToChar(IFormatProvider provider)
  {
    IConvertible convertible = Value as IConvertible;
    return convertible != null ? convertible.ToChar(provider) : char.MinValue;
  }

  public DateTime ToDateTime(IFormatProvider provider)
  {
    IConvertible convertible = Value as IConvertible;
    return convertible != null ? convertible.ToDateTime(provider) : new DateTime();
  }

  public decimal ToDecimal(IFormatProvider provider)
  {
    IConvertible convertible = Value as IConvertible;
    return convertible != null ? convertible.ToDecimal(provider) : new decimal();
  }

  public double ToDouble(IFormatProvider provider)
  {
    IConvertible convertible = Value as IConvertible;
    return convertible != null ? convertible.ToDouble(provider) : 0.0;
  }

  public short ToInt16(IFormatProvider provider)
  {
    IConvertible convertible = Value as IConvertible;
    return convertible != null ? convertible.ToInt16(provider) : (short) 0;
  }

  public int ToInt32(IFormatProvider provider)
  {
    IConvertible convertible = Value as IConvertible;
    return convertible != null ? convertible.ToInt32(provider) : 0;
  }

  public long ToInt64(IFormatProvider provider)
  {
    IConvertible convertible = Value as IConvertible;
    return convertible != null ? convertible.ToInt64(provider) : 0L;
  }

  public sbyte ToSByte(IFormatProvider provider)
  {
    IConvertible convertible = Value as IConvertible;
    return convertible != null ? convertible.ToSByte(provider) : (sbyte) 0;
  }

  public float ToSingle(IFormatProvider provider)
  {
    IConvertible convertible = Value as IConvertible;
    return convertible != null ? convertible.ToSingle(provider) : 0.0f;
  }

  /// <summary>
  /// Returns null, not an empty string, when the value is not convertible.
  /// </summary>
  public string ToString(IFormatProvider provider)
  {
    IConvertible convertible = Value as IConvertible;
    return convertible != null ? convertible.ToString(provider) : null;
  }

  /// <summary>
  /// Returns null when the value is not convertible, whatever conversionType asks for.
  /// </summary>
  public object ToType(Type conversionType, IFormatProvider provider)
  {
    IConvertible convertible = Value as IConvertible;
    return convertible != null ? convertible.ToType(conversionType, provider) : null;
  }

  public ushort ToUInt16(IFormatProvider provider)
  {
    IConvertible convertible = Value as IConvertible;
    return convertible != null ? convertible.ToUInt16(provider) : (ushort) 0;
  }

  public uint ToUInt32(IFormatProvider provider)
  {
    IConvertible convertible = Value as IConvertible;
    return convertible != null ? convertible.ToUInt32(provider) : 0U;
  }

  public ulong ToUInt64(IFormatProvider provider)
  {
    IConvertible convertible = Value as IConvertible;
    return convertible != null ? convertible.ToUInt64(provider) : 0UL;
  }
}
