using System;
using System.Collections;

using Galvilix.EvriMex.MessageQueue;
using Galvilix.Interop;
using Galvilix.EvriMex.Utility;

namespace Galvilix.EvriMex
{
	/// <summary>
	/// What a UI holds of the engine: ProxyEngineController reaches the EngineController of the
	/// service over remoting, DummyEngineController stands in without one.
	/// </summary>
	[CLSCompliant(false)]
	public interface IEngineController
	{
		event EngineControllerStatusChangedHandler OnStatusChanged;
		event MessageSinksChangedHandler OnMessageSinkAdded;
		event MessageSinksChangedHandler OnMessageSinkDeleted;

		StatusCode					GetStatus();
		void						Pause();
		void						Resume();
		void						Pause(Guid messageSinkID, int waitTime);
		void						Resume(Guid messageSinkID);

		IMessageSinkController[]	EnumMessageSinkControllers();
		IMessageSinkController		GetMessageSinkControllerById(Guid messageSinkId);
		void						DeleteMessageSink(Guid messageSinkId);
		void						ConfigMessageSink(Guid messageSinkId);
		IMessageQueue				GetSourceQueue();

		void						VerifyDirectory(string path, bool subFolders);
		void						VerifyMessageSink(Guid messageSinkId, bool bFullVerify);
		void						VerifyAllMessageSinks();
		void						PostponeVerify();
		void						CancelProviderVerify(Guid providerId);

		void						HandleDeviceEvent(DeviceEventArgs args);
		void						EnableWatcher(Guid providerInstanceId, bool bEnable);
		void						DragAndDrop(Guid providerInstanceId, ArrayList messages);
	}
}
