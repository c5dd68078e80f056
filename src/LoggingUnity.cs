/*
 * Client-side Unity implementation of ILogging. Each log call is dropped on the server thread or
 * below the configured level. Otherwise the context object is resolved to a Unity object plus a
 * descriptive text, which Format appends in brackets to the message before it goes to the matching
 * Debug function. Context resolution goes from Unity objects or components to their entity, then
 * tries the networked client game object, then a template prefab, and finally the bare id. A
 * static flag blocks reentry while an entity lookup is running.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using Seltalia.Client;
using Seltalia.Server;
using Seltalia.Server.Scripting;
using UnityEngine;

public class LoggingUnity : ILogging
{
	// used to prevent recursion when finding entity names
	private static bool duringFindContext = false;

	public static bool HasLogLevel(LogLevelEn level)
	{
		// Compares enum values, so a message passes when its level is at or above the configured
		// minimum.
		return EvilSettings.LogLevel <= level;
	}

	private string AddContextString(string contextString, string text)
	{
		if (contextString == null)
		{
			// Each piece is wrapped in angle brackets and appended after a space. For example,
			// null then 'Cmp Foo' gives '<Cmp Foo>', and adding 'Server entity Bar' gives '<Cmp
			// Foo> <Server entity Bar>'.
			return '<' + text + '>';
		}

		if (text == null)
		{
			return contextString;
		}

		return contextString + " <" + text + '>';
	}

	private void FindUnityContext(object context, out UnityEngine.Object uContext, out string contextString)
	{
		if (context == null)
		{
			contextString = null;
			uContext = null;
			return;
		}

		contextString = null;
		var _typeName = context.GetType().Name;
		var _instanceString = context.ToString();
		// Drops the instance text when ToString is only the default type name, so only overridden
		// descriptions are quoted.
		if (_instanceString == context.GetType().ToString())
		{
			_instanceString = null;
		}
		else
		{
			_instanceString =  "'" + _instanceString + "'";
		}

		if (context is UnityEngine.Object)
		{
			if (context is UnityEngine.MonoBehaviour)
			{
				contextString = this.AddContextString(contextString, "MonoBehavior " + _typeName + " " + (_instanceString ?? ""));
			}

			uContext = context as UnityEngine.Object;
			// A destroyed Unity object is falsy, so its name is replaced by '???'.
			contextString = this.AddContextString(contextString, "Client object " + (!uContext ? "???" : uContext.name));
			return;
		}
		else if (context is IComponent)
		{
			if (context is ScriptActivity)
			{
				contextString = this.AddContextString(contextString, "ScriptActivity " + _typeName + " " + (_instanceString ?? "") + ", parent '" + (context as ScriptActivity).Parent + "'");
			}
			else
			{
				contextString = this.AddContextString(contextString, "Cmp " + _typeName + " " + (_instanceString ?? ""));
			}

			// Components add their own description and resolution then continues with their
			// entity. A null entity ends with no Unity context.
			context = (context as IComponent).Entity;
		}

		if (context == null)
		{
			uContext = null;
			return;
		}

		int _entityId = 0;
		if (context is Entity)
		{
			_entityId = (context as Entity).Id;
		}
		else if (context is int)
		{
			_entityId = (int)context;
			if (_entityId == 0)
			{
				uContext = null;
				return;
			}
		}
		else
		{
			// we just don't know what it is
			uContext = null;
			contextString = this.AddContextString(contextString, context.ToString());
			return;
		}

		// A nested call made while a lookup is running returns without a Unity context instead of
		// starting another lookup.
		if (duringFindContext)
		{
			uContext = null;
			return;
		}

		duringFindContext = true;

		try
		{
			if (NOMClient.Instance != null && NOMClient.Instance.HasNetworkObject(_entityId))
			{
				var _cgo = NOMClient.Instance.GetClientGameObject(_entityId);
				if (_cgo)
				{
					uContext = _cgo;
					contextString = this.AddContextString(contextString, "Server entity " + uContext.name);
					return;
				}
			}

			// hmm, it's not on the server, maybe some other kind of template we can name?
			Template template = TemplateManager.FindTemplate(_entityId);
			if (template != null && template.ClientPrefab != null)
			{
				uContext = template.ClientPrefab;
				contextString = this.AddContextString(contextString, "Template entity " + uContext.name);
				return;
			}

			// Fallback when no object is found: the id is appended between tildes, so entity 42
			// gives '~42~'.
			contextString = contextString != null ? contextString + " ~" + _entityId + '~' : "~" + _entityId + '~';
			uContext = null;
		}
		finally
		{
			duringFindContext = false;
		}
	}

	public void LogDebug(bool doStackTrace, LogModuleEn module, object context, string message, object[] args)
	{
		if (Utils.IsServerThread())
		{
			return;
		}

		if (!HasLogLevel(LogLevelEn.Debug))
		{
			return;
		}

		this.UnityLog(UnityEngine.Debug.Log, context, message, args);
	}

	public void LogInfo(bool doStackTrace, LogModuleEn module, object context, string message, object[] args)
	{
		if (Utils.IsServerThread())
		{
			return;
		}

		if (!HasLogLevel(LogLevelEn.Info))
		{
			return;
		}

		this.UnityLog(UnityEngine.Debug.Log, context, message, args);
	}

	public void LogWarning(bool doStackTrace, LogModuleEn module, object context, string message, object[] args)
	{
		if (Utils.IsServerThread())
		{
			return;
		}

		if (!HasLogLevel(LogLevelEn.Warn))
		{
			return;
		}

		this.UnityLog(UnityEngine.Debug.LogWarning, context, message, args);
	}

	public void LogError(bool doStackTrace, LogModuleEn module, object context, string message, object[] args)
	{
		if (Utils.IsServerThread())
		{
			return;
		}

		if (!HasLogLevel(LogLevelEn.Error))
		{
			return;
		}

		this.UnityLog(UnityEngine.Debug.LogError, context, message, args);
	}

	public void LogException(bool doStackTrace, LogModuleEn module, object context, Exception exception)
	{
		if (Utils.IsServerThread())
		{
			return;
		}

		if (!HasLogLevel(LogLevelEn.Error))
		{
			return;
		}

		string text;
		UnityEngine.Object uContext;
		this.FindUnityContext(context, out uContext, out text);
		this.LogExceptionWithContext(uContext, exception, text);
	}

	public void LogExceptionWithContext(UnityEngine.Object uContext, Exception exception, string contextString)
	{
		if (contextString != null && exception != null)
		{
			// inject the context into the exception

			var _field = exception.GetType().GetField("message", BindingFlags.NonPublic | BindingFlags.Instance) ??
				exception.GetType().GetField("_message", BindingFlags.NonPublic | BindingFlags.Instance);

			if (_field != null)
			{
				var _text = (string)_field.GetValue(exception);
				var _newMessage = this.Format(contextString, _text, null);
				_field.SetValue(exception, _newMessage);
			}
		}

		UnityEngine.Debug.LogException(exception, uContext);
	}

	public void Assert(bool doStackTrace, LogModuleEn module, object context, bool condition, string message, object[] args)
	{
		// A passing assertion returns before any thread or level check.
		if (condition)
		{
			return;
		}

		if (Utils.IsServerThread())
		{
			return;
		}

		if (!HasLogLevel(LogLevelEn.Error))
		{
			return;
		}

		this.UnityLog(UnityEngine.Debug.LogError, context, "ASSERT: " + message, args);
	}

	private void UnityLog(Action<object, UnityEngine.Object> logFunction, object context, string message, object[] args)
	{
		UnityEngine.Object uContext;
		string contextString;
		FindUnityContext(context, out uContext, out contextString);
		var text = this.Format(contextString, message, args);
		logFunction(text, uContext);
	}

	public string Format(string contextString, string message, object[] args)
	{
		string text;
		// Without arguments the message is used as is, so braces in it are not treated as format
		// items.
		if (args == null || args.Length == 0)
		{
			text = message;
		}
		else
		{
			text = string.Format(message, args);
		}

		if (contextString != null)
		{
			contextString = '[' + contextString + ']';
			if (string.IsNullOrEmpty(text))
			{
				text = contextString;
			}
			else
			{
				// The bracketed context goes on the same line after a space, or on a new line when
				// the message already spans lines. For example, 'Hit' with context '<Cmp Foo>'
				// gives 'Hit [<Cmp Foo>]'.
				text = text + (!text.Contains("\n") ? " " : "\r\n") + contextString;
			}
		}

		return text;
	}
}
