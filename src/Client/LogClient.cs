/*
 * Feeds Unity's log output into the shared log buffer and adds client details to entries. The
 * constructor hooks Unity's log callback and Dispose unhooks it. Frame numbers come from server
 * time, and a logging pause halts the server only when a network client exists. Context objects
 * become readable labels based on whether they are a MonoBehaviour, any other Unity object or an
 * integer entity id.
 */
using UnityEngine;
using Seltalia.Shared;
using Seltalia.Internal.Client;
using Object = UnityEngine.Object;


namespace Seltalia.Client {
  public class LogClient : LogBuffer {

    public LogClient()
      : base("client", true, true) {
      Application.RegisterLogCallback(HandleUnityLog);
    }


    public override void Dispose() {
      Application.RegisterLogCallback(null);
      base.Dispose();
    }


    public override int GetFrameCount() {
      return ServerTime.ServerFrameNumber;
    }
    public override void PauseServer(string messageHeader, string message, string stacktrace) {
      if (NetworkClient.Instance != null) {
        RNetworkServer.SetServerSpeed(0);
        NetworkClient.OnSystemPausedOnLogging(messageHeader, message, stacktrace);
      }
    }

    /// <summary>
    /// The string starts empty and stays empty when the context matches no case.
    /// </summary>
    protected override void CreateContextString(ref LogEntry entry) {
      entry.ContextString = string.Empty;
      if (entry.ContextObject is MonoBehaviour) {
        var mb = entry.ContextObject as MonoBehaviour;
        // A destroyed component compares equal to null under Unity's equality, so it gets no
        // label.
        if (mb == null) return;

        var tname = entry.ContextObject.GetType().Name;
        var mbname = entry.ContextObject.ToString();
        // The name is quoted only when ToString gives something other than the full type name.
        mbname = mbname == entry.ContextObject.GetType().ToString() ? null : "'" + mbname + "'";

        // GetComponentInParent also checks the object itself; "Hierarchy Parent " marks an entity
        // that was found only on an ancestor.
        var pEntity = mb.GetComponentInParent<EntityReference>();
        var cEntity = mb.GetComponent<EntityReference>();

        if (pEntity != null) {
          entry.ContextString = string.Format("<MonoBehaviour {0} {1}> <{4}Entity «{2}» {3}>",
            tname, mbname ?? string.Empty, pEntity.serverEntityId, pEntity.entityTemplate,
            cEntity != null ? string.Empty : "Hierarchy Parent ");
        } else {
          entry.ContextString = string.Format("<MonoBehaviour {0} {1}>", tname, mbname ?? string.Empty);
        }

      } else if (entry.ContextObject is Object) {
        var tname = entry.ContextObject.GetType().Name;
        var objname = entry.ContextObject.ToString();
        objname = objname == entry.ContextObject.GetType().ToString() ? null : "'" + objname + "'";

        entry.ContextString = string.Format("<Object {0} {1}>", tname, (objname ?? string.Empty));
      } else if (entry.ContextObject is int) {
        var entityId = (int)entry.ContextObject;
        entry.ContextString = "<Entity ID " + entityId + ">";

        // An id known to the client object manager gets its entity template added to the label.
        if (NOMClient.Instance != null && NOMClient.Instance.HasNetworkObject(entityId)) {
          var entity = NOMClient.Instance.GetClientGameObject(entityId);
          if (entity != null) {
            var eref = entity.GetComponent<EntityReference>();
            if (eref != null) {
              entry.ContextString = string.Format("<Entity [{0}] {1}>", entityId, eref.entityTemplate);
            }
          }
        }
      }
    }

    void HandleUnityLog(string logString, string stackTrace, LogType type) {
      // Log types not listed below keep Debug level.
      var level = LogLevelEn.Debug;

      switch (type) {
        case LogType.Log:
          level = LogLevelEn.Info;
          break;
        case LogType.Warning:
          level = LogLevelEn.Warn;
          break;
        case LogType.Error:
        case LogType.Assert:
        case LogType.Exception:
          level = LogLevelEn.Error;
          break;
      }

      // Message and stack trace are joined into one entry, separated by a newline.
      var message = string.Format("{0}\n{1}", logString, stackTrace);
      AddLogInternal(true, level, LogModuleEn.InstanceClient, null, message);

    }
  }
}
