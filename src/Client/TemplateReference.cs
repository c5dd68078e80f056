/*
 * Empty Unity component marked obsolete; it holds no fields or behaviour.
 */
using System;

namespace Seltalia.Client
{
	[Obsolete]
	public class TemplateReference : UnityEngine.MonoBehaviour
	{
	}
}
