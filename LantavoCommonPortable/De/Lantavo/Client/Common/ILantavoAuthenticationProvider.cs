/*
 * Declares a source of authentication state: the current authentication container, a guest user
 * SID, a reset, and property change notification.
 */
using System;
using System.ComponentModel;

using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common {
  public interface ILantavoAuthenticationProvider
    : INotifyPropertyChanged {
    
    LantavoAuthenticationContainer Authentication { get; }
    
    String UserSidGuest { get; }
    
    void Reset();
    
  }
  
}
