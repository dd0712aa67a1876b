// Stand-in for Mirror's weaver attributes. Without the weaver, [Command]/[ClientRpc]/[TargetRpc] methods run as
// plain calls in this one process, [Server]/[Client] add no checks, and [SyncVar] fields are plain fields.
using System;

namespace Mirror
{
	[AttributeUsage(AttributeTargets.Method)]
	public class CommandAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class ClientRpcAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class TargetRpcAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class ServerAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class ClientAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SyncVarAttribute : Attribute
	{
		public string hook;
	}
}
