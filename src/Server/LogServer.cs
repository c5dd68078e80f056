/*
 * Server-side LogBuffer. It stamps entries with the AI frame count, pauses the network server when
 * logging asks for it, and turns context objects into readable strings. Components, entities and
 * integer ids each get their own format.
 */
using System;
using Priority_Queue;
using SeltaliaAsync;
using SeltaliaCommon;
using Seltalia.Shared;

using SeltaliaAsync.Evil;
using Seltalia.Server.Scripting;
using Seltalia.Internal.Server;

namespace Seltalia.Server
{
    /// <summary>
    /// LogBuffer on Server
    /// </summary>
    public class LogServer : LogBuffer
    {
        public LogServer () : base("server") { }

        public override void Dispose()
        {
            base.Dispose();
        }

        public override int GetFrameCount()
        {
            // Returns -1 as the frame until the AI is initialized.
            return AI.IsInitialized ? AI.FrameCount : -1;
        }

        public override void PauseServer(string messageHeader, string message, string stacktrace)
        {
            // Pausing sets the server speed to 0 and notifies the client. Without a network server
            // it does nothing.
            if (NetworkServer.Instance != null)
            {
                NetworkServer.SetServerSpeed(0f);

                RNetworkClient.OnSystemPausedOnLogging(messageHeader, message, stacktrace);
            }
        }

        /// <summary>
        /// Create the context string components
        /// </summary>
        protected override void CreateContextString(ref LogEntry entry)
        {
            entry.ContextString = GetContextStringOfObject(entry.ContextObject);
        }

        /// <summary>
        /// Returns the context string of a given context object
        /// </summary>
        public static string GetContextStringOfObject(object context)
        {
            // Context objects of any other type yield an empty string.
            string ctxString = string.Empty;
            if (context is IComponent)
            {
                ctxString = GetContextString(context as IComponent);
            }
            else if (context is Entity)
            {
                ctxString = "<Entity " + context.ToString() + '>';
            }
            else if (context is int)
            {
                ctxString = "<Entity ID " + context.ToString() + '>';
            }
            return ctxString;
        }

        /// <summary>
        /// Get a context string for Components
        /// </summary>
        public static string GetContextString(IComponent component)
        {
            if (component == null)
            {
                return "<null>";
            }

            string componentName;

            // Everything that reads from the component is wrapped in the try, so a failing
            // ToString or Entity getter ends up in the returned text instead of escaping from
            // logging.
            try
            {
                Entity ownerEntity = component.Entity;
                if (ownerEntity == null)
                {
                    return "<entity: null, component: " + component.GetType() + ">";
                }

                componentName = component.GetType().Name;

                string componentToString = component.ToString();

                // A ToString that just returns the type name, such as the default full name, adds
                // nothing and is left out. Any other text is quoted.
                if (componentToString == component.GetType().ToString() || componentToString == componentName)
                {
                    componentToString = null;
                }
                else
                {
                    componentToString = '\'' + componentToString + '\'';
                }

                // Script activities show their parent and the type of their last started action
                // instead of the generic component format.
                var script = component as ScriptActivity;
                if (script != null)
                {
                    return string.Format("<ScriptActivity, parent '{1}', LastStartedAction: {2}, entity {0}>",
                        ownerEntity != null ? ownerEntity.Id : 0,  script.Parent, script.LastStartedAction != null ? script.LastStartedAction.GetType().Name : "n/a");
                }


                return string.Format("<Cmp {0} {1}> <Entity {2}>", componentName, componentToString ?? string.Empty, ownerEntity);
            }
            catch (Exception ex)
            {
                return "<<<<Context-Exception: " + ex.ToString() + " >>>>";
            }
        }
    }
}
