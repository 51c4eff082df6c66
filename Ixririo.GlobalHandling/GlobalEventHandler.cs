 /*
  * Defines an abstract base for handlers that register global events, and an event-argument type
  * that carries an optional data session and user, each left null when a constructor omits it.
  */
 using System;
 using Ixririo.Base.Data;
 using Ixririo.Authentication;
 
 namespace Ixririo.GlobalHandling
 {
     public abstract class GlobalEventHandler: IGlobalEventHandler
     {
         public abstract void RegisterEventHandlers();
         /// <summary>
         /// Returns null unless a subclass overrides it, so callers must handle a missing user.
         /// </summary>
         protected virtual IxririoUser CurrentUser
         {
             get
             { return null; }
         }
     }

     public class GlobalEventArgs : EventArgs
     {
         public DataSession DataSession { get; set; }
         public IxririoUser CurrentUser { get; set; }
         public GlobalEventArgs() {}
         public GlobalEventArgs(DataSession session)
         {
             this.DataSession = session;
         }

         public GlobalEventArgs(IxririoUser user)
         {
             this.CurrentUser = user;
         }

         public GlobalEventArgs(DataSession session, IxririoUser user)
         {
             this.DataSession = session;
             this.CurrentUser = user;
         }
     }
 }
