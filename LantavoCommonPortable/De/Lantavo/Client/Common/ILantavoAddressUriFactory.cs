/*
 * Declares how a Uri address is built from a read-only client connection setting.
 */
using System;

namespace De.Lantavo.Client.Common {
  internal interface ILantavoAddressUriFactory {
    
    Uri CreateAddressFor( ILantavoClientConnectionSettingReadOnly setting );
    
  }
  
}
