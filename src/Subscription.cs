using System;

namespace RenbeTo.PlciDotNet
{
  public class Subscription : IDisposable
  {
    private bool disposed;

    /// <summary>
    /// Holds the native subscription handle. Dispose and the finalizer only zero this handle; they
    /// do not destroy the subscription.
    /// </summary>
    public Subscription(IntPtr inSubscriptionPtr)
    {
      this.SubscriptionIntPtr = inSubscriptionPtr;
    }

    internal IntPtr SubscriptionIntPtr
    {
      get;
      private set;
    }

    ~Subscription()
    {
      this.Dispose(false);
    }

    /// <summary>
    /// Returns the raw handle value as text.
    /// </summary>
    public override string ToString()
    {
      return this.SubscriptionIntPtr.ToString();
    }

    /// <summary>
    /// Method is necessary to affirm implementation of the <see cref="IDisposable"/> interface.
    /// </summary>
    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }
    #region Protected Methods
    /// <summary>
    /// Dispose the Subscribe resources
    /// </summary>
    /// <param name="disposing"></param>
    protected virtual void Dispose(bool disposing)
    {
      if (this.disposed)
        return;

      this.SubscriptionIntPtr = IntPtr.Zero;
      this.disposed = true;
    }
    #endregion
  }

}
