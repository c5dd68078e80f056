/*
 * Per-frame server driver component. OnEndCreate finds or adds the FarseerWorld and fetches the
 * ServerUpdater, and each Tick advances the time counters, steps physics, updates NOMServer and
 * the updater, and reports profiling. Tick relies on OnEndCreate having run, since both cached
 * components are set only there.
 */
using System;
using Seltalia.Shared;

namespace Seltalia.Server
{
	[Shared.Hidden]
	public class ServerMainLoop : IDisposable, IComponent, IComponentCreationCallback, IValidatableObject
	{
		[Persist]
		[Shared.Hidden]
		public float Time;
		
		[Shared.Hidden]
		[Persist]
		public float DeltaTime;
		
		[Persist]
		[Shared.Hidden]
		public int FrameCount;
		
		[NonSerialized] 
		ServerUpdater updater;
		
		[NonSerialized]
		FarseerWorld farseerWorld;
		
		public ServerMainLoop()
		{
		}
		
		public Entity Entity { get; private set; }
		
		public void OnEndCreate(bool isNewCreated)
		{
			farseerWorld = Entity.CmpOrAdd<FarseerWorld>();
			updater = Entity.Cmp<ServerUpdater>();
			updater.useSpikeProfiler = true;
			ProfilerShared.Init(ProfilerType.ServerMainLoop);
			ProfilerShared.Init(ProfilerType.ServerGameLogic);
		}

		public virtual void Dispose()
		{
			ProfilerShared.DeInit(ProfilerType.ServerMainLoop);
			ProfilerShared.DeInit(ProfilerType.ServerGameLogic);
		}

		public void Tick(float deltaTime)
		{
			ProfilerShared.Start(ProfilerType.ServerMainLoop);
			DeltaTime = deltaTime;
			// Accumulates every delta, so three ticks of 0.02 add 0.06.
			Time += deltaTime;
	 
			// Three separate passes: every PhxWorld finishes its step before any sensor event
			// fires, and left events fire before entered events across all worlds.
			foreach(PhxWorld world in World.CmpList<PhxWorld>())
				world.SimulationStep();
				
			foreach(PhxWorld world in World.CmpList<PhxWorld>())
				world.FireSensorLeftEvents();
				
			foreach(PhxWorld world in World.CmpList<PhxWorld>())
				world.FireSensorEnteredEvents();
			
 			farseerWorld.Step(deltaTime);
			
			NOMServer.Instance.Update();
			FrameCount++;
			updater.AdvanceTime(deltaTime);
			ProfilerShared.Stop(ProfilerType.ServerMainLoop);
			ProfilerShared.Update(ProfilerType.ServerMainLoop);
			ProfilerShared.Update(ProfilerType.ServerGameLogic);
			ProfilerShared.SendInfos();
			
			// Sent every 20th frame, counted after this frame's increment.
			if (FrameCount % 20 == 0)
				RProfilerClient.SetFlowFieldCount(FlowFieldManager.totalRefCounts);
			
			PerfMon.EndOfFrame();
		}
	}
}
