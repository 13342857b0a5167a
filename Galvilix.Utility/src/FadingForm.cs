using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.ComponentModel;
using System.Security.Permissions;

namespace Galvilix.Utility
{
    /// <summary>
	/// This class is a self-fading form.  It will fade in, & remain up.  The user can mouse over
	/// the window to keep it up.  If the user does not mouse over the window, it means that the
	/// balloon was ignored.  The mouse has to actually move out of the window for the window
	/// to fade out.
   ///</summary>
    [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust"),
        PermissionSet(SecurityAction.InheritanceDemand, Name = "FullTrust")]
    public class FadingForm : System.Windows.Forms.Form
	{
		#region Constructors

		public FadingForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		#endregion

		#region Public Interface

		protected override void Dispose( bool disposing )
		{
		   // Skips the work if the form is already disposed, so a second call does nothing.
		   if (!IsDisposed)  // multiple threads may call us here, however "DevComponents" will stage off RunTime library
		   {					// exceptions -> to the OutputWindow suggesting to check that form is not already disposed
			    try
			    {
				   if( disposing && components != null )
						components.Dispose();
			    }
			    finally
			    {
					try 
					{						
						// Exceptions from base disposal are logged and not passed on.
						base.Dispose(disposing);					
					} 
					catch(Exception ex)
					{ 
						DBG.ERROR(ex.ToString()); 
					}
			    }
		    }
		}

		[DefaultValue(typeof(int), "500")]
		[Description("The amount of time for the 'fade in' effect, in milliseconds.")]
		[Category("Fader Settings")]
		public int FadeInInterval
		{
			get 
			{ 
				if (IsDisposed) 
					throw new ObjectDisposedException("Object Disposed"); 

				return mFadeInInterval; 
			}
			set 
			{ 
				if (IsDisposed) 
					throw new ObjectDisposedException("Object Disposed"); 

				mFadeInInterval = value; 
			}
		}

		[DefaultValue(typeof(int), "500")]
		[Description("The amount of time for the 'fade out' effect, in milliseconds.")]
		[Category("Fader Settings")]
		public int FadeOutInterval
		{
			get 
			{ 
				if (IsDisposed) 
					throw new ObjectDisposedException("Object Disposed"); 

				return mFadeOutInterval; 
			}
			set 
			{ 
				if (IsDisposed) 
					throw new ObjectDisposedException("Object Disposed"); 

				mFadeOutInterval = value; 
			}
		}

		[DefaultValue(typeof(double), "1")]
		[Description("The maximum amount of opacity after the form has faded in.")]
		[Category("Fader Settings")]
		public float MaxOpacity
		{
			get 
			{ 
				if (IsDisposed) 
					throw new ObjectDisposedException("Object Disposed"); 

				return mMaxOpacity; 
			}
			set 
			{ 
				if (IsDisposed) 
					throw new ObjectDisposedException("Object Disposed"); 

				mMaxOpacity = value; 
				// A fade always takes ten ticks, whatever the maximum. For example, MaxOpacity 0.8
				// gives steps of 0.08, so at 50 ms per tick a fade lasts about half a second.
				mOpacityIncrement = mMaxOpacity / 10;
			}
		}

		[DefaultValue(typeof(int), "0")]
		[Description("The amount of time the window will stay up before fading out, in milliseconds. 0 means 'never fade'.")]
		[Category("Fader Settings")]
		public int WindowLifetime
		{		
			get 
			{ 
				if (IsDisposed) 
					throw new ObjectDisposedException("Object Disposed"); 
				
				return mWindowLifetime; 
			}
			set 
			{ 
				if (IsDisposed) 
					throw new ObjectDisposedException("Object Disposed"); 
				
				mWindowLifetime = value; 
			}
		}

		public enum LinkType {MoreInfo, CreatePlan, TrialVersion};

		public LinkType Link1Type;
		public LinkType Link2Type = LinkType.TrialVersion;
		/// <summary>
		/// Holds the form fully opaque with the timer stopped until FadeIn or FadeOut is called.
		/// </summary>
		public void Persist()
		{
			bPersist = true;
			mFadingTimer.Stop();
			Opacity = MaxOpacity;
		}

		public void FadeIn()
		{
			bPersist = false;

			switch (mTimerState)
			{
				case TimerState.kFadeIn:	// In the process of doing a fade in, so to speak.
					break;
				case TimerState.kShown:		// Window is showing, and is already faded in, so just reset the timer.
					// Stopping and starting restarts the lifetime countdown from zero.
					this.mFadingTimer.Enabled = true;
					this.mFadingTimer.Stop();
					this.mFadingTimer.Start();
					break;
				case TimerState.kFadeOut:	// In the process of fading out, saw turn around and do a fade-in
					this.mFadingTimer.Enabled = true;
					this.mFadingTimer.Stop();
					mTimerState = TimerState.kFadeIn;
					mFadingTimer.Interval = mFadeInInterval;
					this.mFadingTimer.Start();
					break;
				case TimerState.kHidden:	// Window is hidden, so start from its hidden opacity.
					mTimerState = TimerState.kFadeIn;
					// Becomes visible at the current opacity, which is 0 after a completed fade
					// out.
					this.Visible = true;
					mFadingTimer.Interval = mFadeInInterval;
					mFadingTimer.Start();
					break;
				default:
					break;
			}
		}

		public void FadeOut()
		{
			bPersist = false;

			switch (mTimerState)
			{
				case TimerState.kFadeIn:	// In the process of fading in, so turn around time to beat.
					this.mFadingTimer.Enabled = true;
					this.mFadingTimer.Stop();
					mTimerState = TimerState.kFadeOut;
					mFadingTimer.Interval = mFadeOutInterval;
					this.mFadingTimer.Start();
					break;
				case TimerState.kShown:		// Window is opaque, so go for it!
					this.mFadingTimer.Enabled = true;
					this.mFadingTimer.Stop();
					mTimerState = TimerState.kFadeOut;
					mFadingTimer.Interval = mFadeOutInterval;
					this.mFadingTimer.Start();
					break;
				case TimerState.kHidden:	// Window is already hidden, &c.
					break;
				case TimerState.kFadeOut:	// Already hiding, so go with that.
					break;
				default:
					break;
			}
		}

		#endregion

		#region Private members

		/// <summary>
		/// Windows state machine
		/// </summary>
		private enum TimerState
		{
			kHidden,	// Base invisible state
			kFadeIn,	// Fading in to opacity = 1
			kShown,		// Opaque.  Timer-based countdown to a fade out
			kFadeOut	// Fading out to opacity 0
		}

		private System.Windows.Forms.Timer mFadingTimer;
		
		private TimerState mTimerState;		// Window state machine

		private bool bPersist = false;

		protected float mMaxOpacity = 1;
		protected float mOpacityIncrement = 0.1f;
		protected int mFadeInInterval = 50;
		protected int mFadeOutInterval = 50;
		protected int mWindowLifetime = 5000 ;

		#region Windows Message-related stuff

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components;

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FadingForm));
            this.mFadingTimer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // mFadingTimer
            // 
            this.mFadingTimer.Tick += new System.EventHandler(this.mFadingTimer_Tick);
            // 
            // FadingForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(292, 266);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FadingForm";
            this.Text = "FadingForm";
            this.MouseHover += new System.EventHandler(this.FadingForm_MouseHover);
            this.ResumeLayout(false);

		}
		#endregion

		#endregion

		#region Windows Messages

		/// <summary>
		/// Entry point for the timer-based state machine
		/// </summary>
		private void mFadingTimer_Tick(object sender, System.EventArgs e)
		{
			try
			{
				// After Persist, ticks are ignored until FadeIn or FadeOut clears the flag.
				if (bPersist)
					return;
				
				// If the window is not already in the midst of fading out, 
				// see if the mouse is over the window.  If it is, we want to give
				// ourselves another countdown on the window persisting.  We need to 
				// do this check here (no matter our machine state), because we have 
				// to decide if this really is a windows that's going to go away, or 
				// it's going to stay.
				Rectangle rect = this.Bounds;
				
				// On every tick with the cursor inside the bounds, full opacity is restored and
				// the timer restarts. The form therefore never fades while the cursor stays over
				// it.
				if (rect.Contains(Cursor.Position))
				{
					// Once the cursor is in the window, it is now in the 'stay up'
					// mode.  The window will not close automatically, until the user
					// first moves the mouse, then it's presumed they're done with us, 
					// and its cool to send us on our way.
					mFadingTimer.Stop();
					Opacity = MaxOpacity;
					mFadingTimer.Start();
					return;
				}

				lock(this)
				{
					switch (mTimerState)
					{
						case TimerState.kShown:		// Done staying up, so go away.
							FadeOut();
							break;
						
						case TimerState.kFadeIn:		// Window is fading in
							this.Opacity += mOpacityIncrement;
							if (this.Opacity >= MaxOpacity)
							{
								this.Opacity = MaxOpacity;
								mFadingTimer.Stop();
				
								mTimerState = TimerState.kShown;
								// In kShown the interval becomes the lifetime, so the next tick
								// starts the fade out.
								mFadingTimer.Interval = mWindowLifetime;
								mFadingTimer.Start();
							}
							break;
						
						case TimerState.kFadeOut:
							this.Opacity -= this.mOpacityIncrement;
							if (this.Opacity <= 0)
							{
								this.Opacity = 0;
								mFadingTimer.Stop();
								mTimerState = TimerState.kHidden;
				
								// The form is hidden only after opacity reaches 0. This leaves the
								// state at kHidden, so FadeIn can show it again.
								Hide();
							}
							break;
					}
				}
			}
			catch(Exception exmp)
			{
				DBG.WARNING(exmp.ToString());
			}
		}

		
		/// <summary>
		/// Mouse-over event, which is meant to indicate that the user wants the window
		/// to stay up, and visible.
		/// </summary>
		private void FadingForm_MouseHover(object sender, EventArgs e)
		{
			if (bPersist)
				return;

			// Restarts the fade in from the current opacity rather than jumping straight to full.
			mFadingTimer.Stop();
			mTimerState = TimerState.kFadeIn;
			mFadingTimer.Interval = mFadeInInterval;
			mFadingTimer.Start();
		}

		#endregion
	}
}
