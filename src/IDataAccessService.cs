using System.Collections.Generic;

namespace RenbeTo.PlciDotNet
{
  /// <summary>
  /// Interface for accessing the variable of the PLC, where data types of C# and IEC are the same.
  /// </summary>
  public interface IDataAccessService : System.IDisposable
  {

    /// <summary>
    /// Reads variables by variables name.
    /// </summary>
    /// <param name="variableNames">List of the variable names to read.</param>
    /// <returns>List of the values of read variables.</returns>
    IList<object> ReadVariables(IList<string> variableNames);

    /// <summary>
    /// Writes the values in variables by variables name.
    /// </summary>
    /// <param name="variableNames">List of the variables names to write.</param>
    /// <param name="values">List of the values to write.</param>
    void WriteVariables(IList<string> variableNames, IList<object> values);

    /// <summary>
    /// Creates a subscription for the given variables.
    /// </summary>
    /// <param name="variableNames">List of the variables names.</param>
    /// <returns>Returns the subscription handle </returns>
    Subscription CreateSubscription(IList<string> variableNames);

    /// <summary>
    /// Gets the response of a subscription.
    /// </summary>
    /// <param name="subscriptionHandle"> Handle of the subscription with response data.</param>
    /// <returns>Returns list of variable response data.</returns>
    IList<object> GetResponse(Subscription subscriptionHandle);

    /// <summary>
    /// Destroys a subscription.
    /// </summary>
    /// <param name="subscriptionHandle">Handle of the subscription which contains the variables subscribed.</param>
    void DestroySubscription(Subscription subscriptionHandle);

  }
}
