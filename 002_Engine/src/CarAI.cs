/*
 * Drives a computer-controlled car around a loop of waypoints read from an XML track, setting a
 * steering angle and wheel speed each frame before calling the base car update. LoadTrack must run
 * before Update, because Update reads the track and the two targets that LoadTrack sets. Timers
 * that grow with dT drive a small state machine. Staying nearly stopped sends the car into Back,
 * staying slow for longer sends it into Unblock, and each recovery state times out back to Race.
 * The personality properties scale steering speed, top speed and cornering caution.
 */
using System;
using System.Windows.Forms;
using Microsoft.DirectX;

namespace Engine {
	public class CarAI : Car {
		public enum CarAIState { Wait, Race, Back, Unblock, Round}

		const float pointRadius = 6.5f;
		const float stopVelocity = 0.04f;
		const float blocadeVelocity = 0.5f;
		const float stopDurationToBack = 1f;
		const float backDuration = 1.2f;
		const float roundDuration = 2.6f;
		const float maximalAngleToRound = 0.05f;
		const float angleRounding = 0.2f;
		const float maxTargetDuration = 15f;
		const float maxBlocadeDuration = 6f;
		
		XmlConfig track;
		int currPoint;
		Vector3 currDestPoint;
		Vector3 nextDestPoint;
		float targetDuration;
		bool isTargetingBack;
		float stopDuration;
		float blocadeDuration;
		CarAIState state;
		float stateDuration;
		public CarAIState State {
			get { return state; }
			// Every state change restarts all four timers, so each new state gets its full
			// duration and the stop and blockade checks count from zero.
			set {
				state = value;
				stateDuration = 0;
				stopDuration = 0;
				blocadeDuration = 0;
				targetDuration = 0;
			}
		}
		bool ambition;
		public bool Ambition {
			get { return ambition; }
			set { ambition = value; }
		}
		float ambitionValue;
		public float AmbitionValue {
			get { return ambitionValue; }
			set { ambitionValue = value; }
		}
		float safe;
		public float Safe {
			// With Ambition on, caution drops and speed and reflex rise by the same fraction. For
			// example, AmbitionValue 0.2 turns Safe 10 into 8 and Speed 1 into 1.2.
			get { return Ambition ? safe * (1 - AmbitionValue) : safe; }
			set { safe = value; }
		}
		float precision;
		public float Precision {
			get { return precision; }
			set { precision = value; }
		}
		float speed;
		public float Speed {
			get { return Ambition ? speed * (1 + AmbitionValue) : speed; }
			set { speed = value; }
		}
		float reflex;
		public float Reflex {
			get { return Ambition ? reflex * (1 + AmbitionValue) : reflex; }
			set { reflex = value; }
		}
		float smooth;
		public float Smooth {
			get { return smooth; }
			set { smooth = value; }
		}

		public CarAI(string name) : base(name) {
			Ambition = false;
			AmbitionValue = 0f;
			Safe = 10;
			Precision = 1;
			Speed = 1;
			Reflex = 2;
			Smooth = 1;
		}

		public void LoadTrack(string file) {
			track = new XmlConfig(file);
			currPoint = 1;
			currDestPoint = GetTrackPoint(currPoint);
			nextDestPoint = GetTrackPoint(currPoint + 1);
			isTargetingBack = false;
		}

		override public void Update(double time, float dT) {
			// The physics world auto-disables resting bodies, so all five bodies are re-enabled
			// each frame to keep the car responsive.
			chassis.OdeBody.Enabled = true;
			frontLeftWheel.OdeBody.Enabled = true;
			frontRightWheel.OdeBody.Enabled = true;
			backLeftWheel.OdeBody.Enabled = true;
			backRightWheel.OdeBody.Enabled = true;
			
			stateDuration += dT;
			targetDuration += dT;
			if(velocityLen <= stopVelocity) {
				stopDuration += dT;
			} else {
				stopDuration = 0;
			}
			if(velocityLen <= blocadeVelocity) {
				blocadeDuration += dT;
			} else {
				blocadeDuration = 0;
			}
			
			if(blocadeDuration > maxBlocadeDuration && State != CarAIState.Wait) {
				State = CarAIState.Unblock;
			}
			if(stopDuration > stopDurationToBack && State != CarAIState.Back && State != CarAIState.Wait) {
				State = CarAIState.Back;
			}
			if(State == CarAIState.Back && stateDuration > backDuration) {
				// When reversing ends with the wheels turned more than 0.05 rad, the car races on.
				// Otherwise it spends roundDuration steering at a fixed angle.
				if(Math.Abs(WheelDestinationAngle) > maximalAngleToRound) {
					State = CarAIState.Race;
				} else {
					State = CarAIState.Round;
				}
			}
			if(State == CarAIState.Round && stateDuration > roundDuration) {
				State = CarAIState.Race;
			}
			if(State == CarAIState.Unblock && stateDuration > roundDuration) {
				State = CarAIState.Race;
				blocadeDuration = 0;
			}
			
			
			Vector3 vecToDest = currDestPoint - Translate;
			// A waypoint counts as reached within 6.5 times velocityRelative plus 1.5 units, which
			// is 4.75 at velocityRelative 0.5. A fallback target held for over 15 s is also
			// abandoned.
			if(vecToDest.Length() <= pointRadius * velocityRelative + 1.5f || (isTargetingBack && targetDuration > maxTargetDuration)) {
				currPoint++;
				if(currPoint > track.GetNumNodes("/track/point")) {
					currPoint = 1;
				}
				currDestPoint = GetTrackPoint(currPoint);
				nextDestPoint = GetTrackPoint(currPoint + 1);
				targetDuration = 0;
				isTargetingBack = false;
			}
			// After 15 s without reaching the target, the car aims at the previous point and marks
			// it as a fallback target.
			if(targetDuration > maxTargetDuration && isTargetingBack == false) {
				currPoint--;
				if(currPoint < 1) {
					currPoint = track.GetNumNodes("/track/point");
				}
				nextDestPoint = currDestPoint;
				currDestPoint = GetTrackPoint(currPoint);
				targetDuration = 0;
				isTargetingBack = true;
			}
			// The aim point moves from the current waypoint toward the next by Smooth divided by
			// the squared distance. At Smooth 1 and 10 units away it moves 1% of the segment; at 1
			// unit away it reaches the next point.
			Vector3 newPoint = currDestPoint + (nextDestPoint - currDestPoint) * (Smooth / vecToDest.LengthSq());
			float nextPointAngle = CalculateAngle(nextDestPoint);
			float newPointAngle = CalculateAngle(newPoint);
			
			switch(State) {
			case CarAIState.Race:
				WheelDestinationAngle = newPointAngle;
				break;
			case CarAIState.Back:
				WheelDestinationAngle = 0.7f * (-newPointAngle);
				break;
			case CarAIState.Round:
				// Math.Sign keeps the current turning side. A wheel angle of exactly 0 gives 0, so
				// the car then steers straight.
				WheelDestinationAngle = angleRounding * Math.Sign(WheelDestinationAngle);
				break;
			case CarAIState.Unblock:
				WheelDestinationAngle = 0;
				break;
			}
			
			angleCurrentSpeed = angleSpeed * Reflex;

			float distInfluence = 25;

			switch(State) {
			case CarAIState.Race:
			case CarAIState.Round:
				WheelVelocity = maxWheelSpeed * Speed;
				if(vecToDest.Length() < distInfluence) {
					// Both angles carry the same carDirAngle offset, so their difference lies in
					// (-2π, 2π) and is folded into [-π, π].
					float diff = newPointAngle - nextPointAngle;
					if(diff > Math.PI) {
						diff -= (float)(2 * Math.PI);
					}
					if(diff < -Math.PI) {
						diff += (float)(2 * Math.PI);
					}
					diff = Math.Abs(diff);
					// Slowdown grows as the car nears the target and as the turn toward the next
					// point sharpens. At 10 units with a π/4 turn, 0.6 × 0.5 = 0.3, and with Safe
					// 10 that gives 3, which the cap limits so speed keeps at least 15%.
					float infl = (1f - vecToDest.Length() / distInfluence) * (2 * diff / (float)Math.PI);
					WheelVelocity *= (1 - Math.Min(infl * Safe, 0.85f));
				}
				break;
			case CarAIState.Back:
			case CarAIState.Unblock:
				WheelVelocity = -maxWheelBackSpeed;
				break;
			case CarAIState.Wait:
				WheelVelocity = 0;
				break;
			}
			
			base.Update(time, dT);
		}

		Vector3 GetTrackPoint(int pointNumber) {
			// Any index is mapped onto 1..N for the 1-based XPath positions, so 11 with 10 points
			// becomes 1; the track needs at least one point. Each call adds a fresh random offset
			// scaled by Precision to x and z, and uses the car's own height.
			pointNumber = (pointNumber - 1) % track.GetNumNodes("/track/point") + 1;
			return new Vector3(track.GetFloat("/track/point[" + pointNumber + "]/x")+Precision * (ResourceCenter.Instance().RandomFloat() - 0.5f), Translate.Y,
					   track.GetFloat("/track/point[" + pointNumber + "]/z")+Precision * (ResourceCenter.Instance().RandomFloat() - 0.5f));
		}

		float CalculateAngle(Vector3 point) {
			Vector3 vectorToPoint = point - Translate;
		
			float point_angle = (float)Math.Atan2(vectorToPoint.Z, vectorToPoint.X);
			return point_angle - carDirAngle;
		}
	}
}
