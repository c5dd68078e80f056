/*
 * Turns flags set by other input code, together with the EvilHand's state, into the hand
 * animation's EvilHandState each time UpdateEvilHand is called, and schedules idle animations and
 * alternating slaps. FindState checks its conditions in a fixed priority order. UpdateEvilHand
 * writes the result and watches hand.lastTimeInputPositionMoved to stop or start idle animation.
 * hand must be assigned before UpdateEvilHand runs.
 */
using System;
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Client
{
[AddComponentMenu("Sage/Game/EvilHandSage_GameController")]
public class EvilHandSage_GameController : EvilHandSage_BaseController
{
	[NonSerialized]
	public EvilHand hand;

	private float nextTimeIdleAnimation;
	public float timeIdleAnimation = 60;
	public float timeSubsequentIdleAnimation = 20;
	private float lastTimeInputPositionMoved;
	private float lastTimeSlap = -100;
	public float timeUntilSlapReset = 1;

	public bool dragMouse;			// shovingObjects in hand
	public bool digging;			// draw dig circle
	public bool fillTile;
	public bool roomPaint;

	public bool removeGimmick;

	public float evilHandIsNearUntil;

	public bool enemyIsNear;

	public override void DoAwake ()
	{
		nextTimeIdleAnimation = Time.time + timeIdleAnimation;

		base.DoAwake ();
	}

	public void UpdateEvilHand ()
	{
		EvilHandMainState state = FindState ();
		if (state != EvilHandState)
		{
			EvilHandState = state;
		}

		// Comparing with the cached copy detects any movement since the last call, and only then
		// is a running idle animation stopped.
		if (lastTimeInputPositionMoved != hand.lastTimeInputPositionMoved)
		{
			lastTimeInputPositionMoved = hand.lastTimeInputPositionMoved;

			if (EvilHandState == EvilHandMainState.idle)
			{
				Trigger_stop_idle_animation ();
			}
		}

		// With the default settings, if input last moved at 100 s, the first idle animation fires
		// after 160 s and then every 20 s until movement happens again.
		if (Time.time > lastTimeInputPositionMoved + timeIdleAnimation && Time.time > nextTimeIdleAnimation)
		{
			Trigger_idle_animation ();
			nextTimeIdleAnimation = Time.time + timeSubsequentIdleAnimation;
		}
	}

	private EvilHandMainState FindState ()
	{
		if (hand.HandPickingUpOrCarrying ())
		{
			return EvilHandMainState.PickupObject;
		}

		if (dragMouse)
		{
			return EvilHandMainState.Shove;
		}

		if (digging || removeGimmick)
		{
			return EvilHandMainState.Point;
		}

		if (roomPaint)
		{
			return EvilHandMainState.RoomPaint;
		}

		if (fillTile)
		{
			return EvilHandMainState.RoomPaint;
		}

		if (Time.time < evilHandIsNearUntil)
		{
			return Config.PointPickingHand || InputMode.ShiftPressed () ?
				EvilHandMainState.Point
				: EvilHandMainState.EvilHandIsNear;
		}

		if (enemyIsNear)
		{
			return EvilHandMainState.Point;
		}

		return InputMode.ShiftPressed () ? EvilHandMainState.Point : EvilHandMainState.idle;
	}

	public void Slap ()
	{
		// After a pause longer than timeUntilSlapReset the sequence restarts at IdleToRight;
		// quicker slaps alternate between RightToLeft and LeftToRight.
		if (lastTimeSlap + timeUntilSlapReset < Time.time)
		{
			slap_type = EvilHandSlap.IdleToRight;
		}
		else if (slap_type == EvilHandSlap.LeftToRight || slap_type == EvilHandSlap.IdleToRight)
		{
			slap_type = EvilHandSlap.RightToLeft;
		}
		else if (slap_type == EvilHandSlap.RightToLeft)
		{
			slap_type = EvilHandSlap.LeftToRight;
		}
		lastTimeSlap = Time.time;
		Trigger_Slap ();
	}
}
}
