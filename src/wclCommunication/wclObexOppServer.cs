/*
 * An OBEX server that passes connect and get requests from its data connection on to optional
 * event handlers, giving handlers only the description or MIME type.
 */
using System;
using System.IO;

namespace wclCommunication
{
       public class wclObexOppServer : wclCustomObexServer
       {
               protected override void DoConnect(Guid Target, Guid Who, String Description)
               {
                      // Target and Who are dropped here.
                      if (this.OnConnect != null)
                         this.OnConnect(this, Description);
               }

               protected override void DoGetRequest(String Name, String Mime, out wclObexServerOperationResult Result, out Stream Stream)
               {
                      base.DoGetRequest(Name, Mime, out Result, out Stream);
                      // The base call comes first so Result and Stream are always assigned, even
                      // with no handler attached. A handler's out values then replace them.
                      if (this.OnGetRequest != null)
                         this.OnGetRequest(this, Mime, out Result, out Stream);
               }

         public wclObexOppServer(wclServerClientDataConnection Connection)
             : base(Connection)
         {
                      this.OnConnect = null;
                      this.OnGetRequest = null;
         }

#region Events
         public event wclObexOppServerConnectEvent OnConnect;
         public event wclObexOppServerGetRequestEvent OnGetRequest;
#endregion
       }
}
