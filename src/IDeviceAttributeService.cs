using System;
using System.Collections.Generic;
using RenbeTo.PlciDotNet.Internal;
namespace RenbeTo.PlciDotNet
{
  /// <summary>
  /// Reads and writes device attributes identified by StandardDeviceAttribute codes.
  /// </summary>
  public interface IDeviceAttributeService : IDisposable
  {
    /// <summary>
    /// Returns the value of a device attribute.
    /// </summary>
    /// <param name="attributeId"> Code of the device attribute to read.</param>
    /// <returns>Read value of attribute.</returns>
    object GetAttribute(StandardDeviceAttribute attributeId);

    /// <summary>
    /// Returns the value of a device attribute.
    /// </summary>
    /// <typeparam name="T">Data type to which the attribute is to be converted.</typeparam>
    /// <param name="attributeId">Code of the device attribute to read.</param>
    /// <returns>Read value of attribute.</returns>
    T GetAttribute<T>(StandardDeviceAttribute attributeId);

    /// <summary>
    /// Takes raw short codes, so attributes outside StandardDeviceAttribute can also be requested.
    /// Every defined code fits in a short.
    /// </summary>
    IList<object> GetAttributes(IList<short> attributes);
    /// <summary>
    /// Overload that also names the EncodingType used for the written value.
    /// </summary>
    void SetAttribute<T>(StandardDeviceAttribute attributeId, T value, EncodingType encoding);

    /// <summary>
    /// Sets a value to a writeable device attribute.
    /// </summary>
    /// <typeparam name="T">Data type of the value to write.</typeparam>
    /// <param name="attributeId">Code of the device attribute to write.</param>
    /// <param name="value">Value of the device attribute to write</param>
    void SetAttribute<T>(StandardDeviceAttribute attributeId, T value);

    /// <summary>
    /// Takes the codes as raw shorts and the values as a separate list.
    /// </summary>
    void SetAttributes(IList<short> attributeIds, IList<object> values);
  }
}
