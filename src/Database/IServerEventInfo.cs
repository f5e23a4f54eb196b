/*
 * Event info extended with a settable workspace name and a settable location Guid.
 */
using System;

namespace SyncLib.Database
{
	public interface IServerEventInfo : IEventInfo
	{
		String WorkspaceName { get; set; }

		Guid LocationId { get; set; }

	}
}
