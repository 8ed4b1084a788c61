/*
 * Updater step contract: id, progress, and a coroutine reporting results via callback.
 */
using System;
using System.Collections;

namespace LANNOLIX.Updater.Tasks.Interface {
	public interface IUpdaterTask
	{
		int Id { get; }
		float Progress { get; }
		IEnumerator Execute(Action<UpdaterResult> onComplete);
	}
}
