/*
 * Pays salaries on a repeating timer of PaydayInterval started at creation, and keeps the next due
 * time in synced state. On each payday, every NotificationManager is told the summed
 * EffectiveSalary of its owner's MonsterPayday components. Then the global Payday event is raised
 * and a sound plays. BlockPayday removes the timer until PaydayNow runs one payday at once and
 * restarts it.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
/// <summary>
/// This class takes care of paying out the monthly salary. For each currently
/// active monster, with a PayRequest there is the (salary)*(time since last pay) gold paid
/// </summary>
public class PaydayCounter : IComponent, IComponentCreationCallback
{
	[Synch, Hidden, Persist]
	float nextPaydayTime;
	[Synch, Hidden, Persist]
	bool blocked;
	
	public Entity Entity { get; private set; }
	
	public static EventRegistrar Payday 
	{
		get { return new EventRegistrar(null, "Payday"); }
	}

	float NextPaydayTime
	{
		get
		{
			return nextPaydayTime;
		}
		set
		{
			nextPaydayTime = value;
			Dirty_PaydayCounter.NextPaydayTime (this, nextPaydayTime);
		}
	}

	bool Blocked 
	{
		get { return blocked; }
		set { ServerUtils.Set(this, 21286, ref blocked, value); }
	}

	public void OnEndCreate (bool isNewCreated)
	{
		if (isNewCreated)
		{
			AI.Updater.AddPeriodicEvent(OnPayday, Constants.Instance.PaydayInterval);
			NextPaydayTime = AI.Time + Constants.Instance.PaydayInterval;
		}
	}

	public void BlockPayday()
	{
		Blocked = true;
		AI.Updater.RemoveEvent(OnPayday);
	}

	/// <summary>
	/// Does nothing unless payday is blocked, so calling it twice pays only once.
	/// </summary>
	public void PaydayNow()
	{
		if (Blocked)
		{
			OnPayday(0, null);
			AI.Updater.AddPeriodicEvent(OnPayday, Constants.Instance.PaydayInterval);
			Blocked = false;
		}
	}

	void OnPayday(float timeLeft, Updater.TimedEvent timedEvent)
	{
		// Resetting the due time first makes it right for a payday forced by PaydayNow as well.
		NextPaydayTime = AI.Time + Constants.Instance.PaydayInterval;
		foreach (var notifm in World.CmpList<NotificationManager>())
		{
			float sum = World.CmpList<MonsterPayday>(notifm.Entity.Owner).EvilSum(c => c.EffectiveSalary);
			notifm.Notify(NotificationType.Payday, sum);
		}

		Payday.Raise();
		Seltalia.Server.RSoundManager.PlaySound((Player)null, (Entity)null, "ui_payday", false);
	}
}

}
