/*
 * Lets the player drive a car from the keyboard by polling DirectInput each frame and setting the
 * four axle motors directly. Each motor gets a target speed (Velocity2) and the force allowed to
 * reach it (MaxForce2). Up drives the rear axles, Down brakes or reverses, no pedal applies an
 * engine brake, and the arrow keys steer. Space then overrides the rear axles. Key events and
 * window messages are accepted and ignored.
 */
using System;
using System.Windows.Forms;
using Microsoft.DirectX.DirectInput;

namespace Engine {
	public class CarInputable : Car, IInputable {
	
		bool activeInput;
		public bool ActiveInput {
			get { return activeInput; }
			set { activeInput = value; }
		}
		
		public CarInputable(string name) : base(name) {
		}
		
		public void Input(double time, float dT) {
			// Does nothing until the car has a chassis.
			if (chassis == null) {
				return;
			}
			KeyboardState state = GameWorld.Instance().Keyboard.GetCurrentKeyboardState();
			// Physics auto-disables resting bodies, so when the back-left wheel is asleep all four
			// wheels are woken for the motors to act.
			if (!backLeftWheel.OdeBody.Enabled) {
				frontLeftWheel.OdeBody.Enabled = true;
				frontRightWheel.OdeBody.Enabled = true;
				backLeftWheel.OdeBody.Enabled = true;
				backRightWheel.OdeBody.Enabled = true;
			}
		
			if (state[Key.UpArrow] == true) {
				backRightAxel.Velocity2 = maxWheelSpeed;
				backLeftAxel.Velocity2 = maxWheelSpeed;
				backRightAxel.MaxForce2 = power;
				backLeftAxel.MaxForce2 = power;
				// Front axles are freed, as a brake with Down may have left them locked.
				frontRightAxel.MaxForce2 = 0;
				frontLeftAxel.MaxForce2 = 0;
			}
			else if (state[Key.DownArrow] == true) {
				// The car brakes only when moving faster than 0.1, not already reversing, and with
				// its heading within about 90° of its travel direction; all four axles are then
				// held at zero. Otherwise Down reverses.
				if(velocityLen > 0.1f && backRightAxel.Velocity2 >= 0 && Math.Abs(velocityAngle - carDirAngle) < 1.57f) {
					backRightAxel.Velocity2 = 0;
					backLeftAxel.Velocity2 = 0;
					frontRightAxel.Velocity2 = 0;
					frontLeftAxel.Velocity2 = 0;
					backRightAxel.MaxForce2 = breakepower;
					backLeftAxel.MaxForce2 = breakepower;
					frontRightAxel.MaxForce2 = breakepower;
					frontLeftAxel.MaxForce2 = breakepower;
					
				} else {
					backRightAxel.Velocity2 = -maxWheelBackSpeed;
					backLeftAxel.Velocity2 = -maxWheelBackSpeed;
					backRightAxel.MaxForce2 = power;
					backLeftAxel.MaxForce2 = power;
					frontRightAxel.MaxForce2 = 0;
					frontLeftAxel.MaxForce2 = 0;
				}
			}
			else {
				backRightAxel.Velocity2 = 0;
				backLeftAxel.Velocity2 = 0;
				// With no pedal pressed, the rear axles are pulled toward zero speed with the
				// engine-brake force.
				backRightAxel.MaxForce2 = enginebreakepower;
				backLeftAxel.MaxForce2 = enginebreakepower;
				frontRightAxel.MaxForce2 = 0;
				frontLeftAxel.MaxForce2 = 0;
			}

			if (state[Key.LeftArrow] == true) {
				WheelDestinationAngle = angleMax;
				angleCurrentSpeed = angleSpeed;
			}
			else if (state[Key.RightArrow] == true) {
				WheelDestinationAngle = -angleMax;
				angleCurrentSpeed = angleSpeed;
			}
			else {
				WheelDestinationAngle = 0;
				// Released steering returns to centre at a rate proportional to how far the
				// front-left wheel is turned.
				angleCurrentSpeed = Math.Abs(frontLeftAxel.Angle1) * angleBackSpeed;
			}
			
			// This runs after the pedal code, so it overrides the rear axles. Below speed 2.4 the
			// rear wheels are locked with 1.9 times power; above it they are held at 1.15 with 1.3
			// times power.
			if(state[Key.Space] == true) {
				if(velocityLen < 2.4f) {
					backLeftAxel.Velocity2 = backRightAxel.Velocity2 = 0;
					backLeftAxel.MaxForce2 = backRightAxel.MaxForce2 = power * 1.9f;
					backRightAxel.Velocity2 = backRightAxel.Velocity2 = 0;
					backRightAxel.MaxForce2 = backRightAxel.MaxForce2 = power * 1.9f;
				} else{
					backLeftAxel.Velocity2 = backRightAxel.Velocity2 = 1.15f;
					backLeftAxel.MaxForce2 = backRightAxel.MaxForce2 = power * 1.3f;
					backRightAxel.Velocity2 = backRightAxel.Velocity2 = 1.15f;
					backRightAxel.MaxForce2 = backRightAxel.MaxForce2 = power * 1.3f;
				}
			}
		}
		
		public void OnKeyEvent(Keys key, bool isKeyDown, bool isKeyUp) {
		}
		
		public IntPtr OnMsgProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam, ref bool noFurtherProcessing) {
			return IntPtr.Zero;
		}
	}
}
