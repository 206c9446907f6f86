/*
 * Turns player input into movement, sprint, crouch, aim, jump, roll and context actions for a
 * third-person character, writing them into inherited fields that the base animator and motor then
 * use. LateUpdate reads input and camera rotation. FixedUpdate runs the inherited motor, animator
 * and HUD updates, then picks a camera state from the crouch and aim flags. A coroutine started in
 * Awake runs the environment checks at the end of every frame. The inputType field chooses the
 * source: mobile reads CrossPlatformInputManager, while keyboard and controller read Unity's Input
 * axes and buttons.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;

namespace Invector.CharacterController
{
	[RequireComponent(typeof(Rigidbody))]
	[RequireComponent(typeof(CapsuleCollider))]			
	public class ThirdPersonController : ThirdPersonAnimator
    {
        /// <summary>
        /// Finds the controller in the scene on first access and caches it. If none exists the
        /// cache stays null, so every later access searches again.
        /// </summary>
        public static ThirdPersonController instance
        {
            get
            {
                if (_instance == null)
                    _instance = GameObject.FindObjectOfType<ThirdPersonController>();
                return _instance;
            }
        }
        /// <summary>
        /// Movement and action input is read only while this is true. It defaults to false here, so
        /// the character ignores those inputs until it is set.
        /// </summary>
        public bool testtip = false;
        private static ThirdPersonController _instance;

        void Awake()
        {
			// The loop in UpdateRaycast never exits, so this single start keeps the checks running
			// until the object is destroyed or its GameObject is deactivated.
			StartCoroutine ("UpdateRaycast");
        }

        void Start()
        {
            InitialSetup();
        }

        void FixedUpdate()
        {                                  
            // The camera state is chosen last, from the crouch and aiming flags that input
            // handling set during the previous LateUpdate.
            UpdateMotor();                                                   
            UpdateAnimator();                  
            UpdateHUD();
            ControlCameraState();
        }

        void LateUpdate()
        {
            // Input is read after Update, so flags set here first take effect in the next
            // FixedUpdate.
            HandleInput();
            RotateWithCamera();
            DebugMode();
        }

        void HandleInput()
        {
            CloseApp();
            CameraInput();
            // Camera input and the quit key above still work while the player is locked or testtip
            // is false.
            if (lockPlayer == false && testtip == true)
            {
                ControllerInput();
                RunningInput();
                RollingInput();
                CrouchInput();
                AimInput();
                JumpInput();
            }
            else
            {                
                // Clearing these stops the character instead of letting it keep the last axis
                // value and sprint state.
                input = Vector2.zero;
                speed = 0f;
                canSprint = false;
            }
        }

		public IEnumerator UpdateRaycast()
		{
			// Waits until rendering has finished, then runs the four checks once per frame in this
			// fixed order.
			while (true) {
				yield return new WaitForEndOfFrame ();
				CheckAutoCrouch();
				CheckForwardAction();
				StopMove();
				SlopeLimit();
			}
		}

        #region ControllerInputs        

        /// <summary>
        /// Crouch takes priority: crouch with aim gives CrouchAim, crouch alone gives Crouch, aim
        /// alone gives Aim, and neither gives Default.
        /// </summary>
        void ControlCameraState()
        {
            if (crouch)
            {
                if (aiming)
                {
                    tpCamera.ChangeState("CrouchAim", true);
                }
                else
                {
                    tpCamera.ChangeState("Crouch", true);
                }
            }
            else if (aiming)
            {
                tpCamera.ChangeState("Aim", true);
            }
            else
            {
                tpCamera.ChangeState("Default", true);
            }
        }

        void ControllerInput()
        {
			if (inputType == InputType.Mobile && testtip == true)
            {
                    var h = CrossPlatformInputManager.GetAxis("Horizontal");
                    var v = CrossPlatformInputManager.GetAxis("Vertical");
                    input = new Vector2(h, v);                
            }
            
            else if (inputType == InputType.KeyBoard)
            {
                if (testtip == true)
                {
                    var h = Input.GetAxis("Horizontal");
                    var v = Input.GetAxis("Vertical");
                    input = new Vector2(h, v);
                   }
            }

			else if (inputType == InputType.Controler && testtip == true)
			{
				
				// Stick values below the dead zone are dropped, and larger ones are rescaled so
				// movement ramps from zero at the dead zone edge. For example, a magnitude of
				// 0.625 becomes (0.625 - 0.25) / 0.75 = 0.5, and a full 1.0 stays 1.0, with the
				// direction unchanged.
				var deadZone = 0.25f;
				var h = Input.GetAxis("LeftAnalogHorizontal");
				var v = Input.GetAxis("LeftAnalogVertical");
				input = new Vector2(h, v);

				if (input.magnitude < deadZone) {
					input = Vector2.zero;
				} else {
					input = input.normalized * (input.magnitude - deadZone) / (1 - deadZone);
				}
			}

        }

        /// <summary>
        /// Camera rotation runs every frame whatever the lock state. Only the keyboard path passes
        /// the scroll wheel to zoom.
        /// </summary>
        void CameraInput()
        {
            if (inputType == InputType.Mobile)
            {
                tpCamera.RotateCamera(CrossPlatformInputManager.GetAxis("Mouse X"), CrossPlatformInputManager.GetAxis("Mouse Y"));
            }
            else if (inputType == InputType.KeyBoard)
            {
                tpCamera.RotateCamera(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));                 
                tpCamera.Zoom(Input.GetAxis("Mouse ScrollWheel"));
            }
            else if (inputType == InputType.Controler)
            {
                tpCamera.RotateCamera(Input.GetAxis("RightAnalogHorizontal"), Input.GetAxis("RightAnalogVertical")); 
            }
        }        

        /// <summary>
        /// On mobile, pressing RB starts a sprint when stamina and stick input are present.
        /// Releasing RB, running out of stamina, dropping input or aiming ends it. On other inputs
        /// a sprint also needs the character on the ground and not aiming or crouching. Because of
        /// the else-if chain, the stop check there is skipped on a frame where RB is pressed.
        /// </summary>
        void RunningInput()
        {
			if(inputType == InputType.Mobile && testtip == true)
            {       
                if (CrossPlatformInputManager.GetButtonDown("RB") && currentStamina > 0 && input.sqrMagnitude > 0.1f)
                {
					if (testtip == true) {
						canSprint = true;
					}
                }
                if ((CrossPlatformInputManager.GetButtonUp("RB") || currentStamina <= 0 || input.sqrMagnitude < 0.1f || (aiming)) && testtip == true)
                {                    
                    canSprint = false;                    
                }                             
            }
            else if (Input.GetButtonDown("RB") && currentStamina > 0 && input.sqrMagnitude > 0.1f && testtip == true)
            {
                if (onGround && !aiming && !crouch)
                {
					canSprint = true;
                }
            }
			else if (Input.GetButtonUp("RB") || currentStamina <= 0 || input.sqrMagnitude < 0.1f || (aiming && testtip == true))
            {                
				canSprint = false;              
            }

            // Stamina drains 0.5 per frame while sprinting and refills 1 per frame otherwise,
            // clamped to 0..startingStamina. With a starting value of 100, a full sprint lasts 200
            // frames and a full refill takes 100.
            if (canSprint)
            {
                currentStamina -= 0.5f;
                if (currentStamina < 0)
                    currentStamina = 0;
            }
            else
            {
                currentStamina += 1;
                if (currentStamina >= startingStamina)
                    currentStamina = startingStamina;
            }
        }

        void CrouchInput()
        {
            // While autoCrouch is set, crouch is forced on regardless of buttons.
            // CheckForwardAction sets it when an AutoCrouch-tagged object is in front.
            if (autoCrouch)
            {
                crouch = true;
            }
            else
            {
                // Hold mode sets crouch on every frame, so it drops as soon as Y is released or
                // the character leaves the ground. Toggle mode flips it only on the press frame.
                // The non-mobile paths also refuse while an action is running.
                if (pressToCrouch)
                {
					if (inputType == InputType.Mobile && testtip == true) {
						crouch = (CrossPlatformInputManager.GetButton ("Y") && onGround) ? true : false;
					} else {
						crouch = (Input.GetButton ("Y") && onGround && !actions) ? true : false;
					}
                }
                else
                {
                    if (inputType == InputType.Mobile && testtip == true)
                    {
						if (CrossPlatformInputManager.GetButtonDown("Y") && onGround && testtip == true)                        
                            crouch = !crouch;                        
                    }
					else if (Input.GetButtonDown("Y") && onGround && !actions && testtip == true)
						crouch = !crouch;                    
                }
            }
        }

        /// <summary>
        /// Only sets jump. A jump is refused while crouching, airborne or during an action.
        /// </summary>
        void JumpInput()
        {
			if(inputType == InputType.Mobile && testtip == true)
			{
				if (CrossPlatformInputManager.GetButtonDown("X") && !crouch && onGround && !actions && testtip == true)
					jump = true;
			}
			else if (Input.GetButtonDown("X") && !crouch && onGround && !actions && testtip == true)
				jump = true;
        }
             
        void AimInput()
        {
			// Aiming is frozen during a quick turn or an action. Otherwise crouching forces aim
			// off, and LB toggles aim only while standing.
			if (!quickTurn180 && !actions && testtip == true)
            {                
                if (crouch)
                    aiming = false;
                if (inputType == InputType.Mobile)
                {
                    if (CrossPlatformInputManager.GetButtonDown("LB") && !crouch && testtip == true)                        
                        aiming = !aiming;                       
                }
                else if (Input.GetButtonDown("LB") && !crouch && testtip == true)                    
                    aiming = !aiming;                    
            }
        }

        void RollingInput()
        {
            if (inputType == InputType.Mobile)
            {
				if (CrossPlatformInputManager.GetButtonDown("B") && testtip == true)
               {
					Rolling();
				}
            }
			else if (Input.GetButtonDown("B") && testtip == true)
				Rolling();
        }

        #endregion  
        /// <summary>
        /// The detected object is matched by tag in this order, and the first match wins.
        /// AutoCrouch sets its flag directly without a TriggerAction. Ladder entries are ignored
        /// while jumping. When nothing is in front, any interaction prompt still showing is hidden.
        /// </summary>
        void CheckForwardAction()
        {
            GameObject itemObject = CheckActionObject();
            if (itemObject != null)
            {
                try
                {                   
                    if (itemObject.CompareTag("ClimbUp"))
                    {
                        DoAction(itemObject, ref climbUp);                     
                    }
                    else if (itemObject.CompareTag("StepUp"))
                    {
                        DoAction(itemObject, ref stepUp);
                    }
                    else if (itemObject.CompareTag("JumpOver"))
                    {
                        DoAction(itemObject, ref jumpOver);
                    }
                    else if (itemObject.CompareTag("AutoCrouch"))
                    {
						autoCrouch = true;
                    }
                    else if (itemObject.CompareTag("EnterLadderBottom") && !jump)
                    {
                        DoAction(itemObject, ref enterLadderBottom);
                    }
                    else if (itemObject.CompareTag("EnterLadderTop") && !jump)
                    {
                        DoAction(itemObject, ref enterLadderTop);
                    }
                }
                catch (UnityException e)
                {
                    Debug.LogWarning(e.Message);                    
                }               
            }
            else if (hud != null && hud.showInteractiveText)
                hud.DisableSprite();
        }

        /// <summary>
        /// The ref parameter lets one method set whichever action flag the caller passes. A missing
        /// TriggerAction only logs a warning. A prompt is shown unless the trigger is automatic.
        /// </summary>
        void DoAction(GameObject hitObject, ref bool action)
        {
            TriggerAction trigger = hitObject.transform.GetComponent<TriggerAction>();
            if (!trigger)
            {
                Debug.LogWarning("Missing TriggerAction Component on " + hitObject.transform.name + "Object");
                return;
            }
            if (hud != null && !trigger.autoAction)
            {
                hud.EnableSprite(trigger.message);
            }

            if (inputType == InputType.Mobile)
            {
                // Since && binds tighter than ||, this means a press of A without a running
                // action, or an automatic trigger without a running action. The mobile path fires
                // only on the press frame, while the other path below fires while A is held.
                if (CrossPlatformInputManager.GetButtonDown("A") && !actions || trigger.autoAction && !actions)
                {
                    if (hud != null) hud.DisableSprite();
                    matchTarget = trigger.target;                   
                    transform.rotation = hitObject.transform.rotation;                                       
                    action = true;
                }
            }
			else if ((Input.GetButton("A") && !actions) || trigger.autoAction && !actions && (testtip == true))
			{
				action = true;
				if (hud != null) hud.DisableSprite();
				matchTarget = trigger.target;
      
				// Rotation is copied from the trigger object so the character faces the obstacle,
				// and matchTarget records the trigger's target for the action.
				transform.rotation = hitObject.transform.rotation;
			}
        }
		
		/// <summary>
		/// Runs each physics step while the character is inside a trigger. At the bottom, the
		/// character leaves the ladder on B or when moving down (speed &lt;= -0.05) unless it is
		/// still entering. At the top, it leaves when moving up (speed &gt;= 0.05) and not entering
		/// from the top.
		/// </summary>
		void OnTriggerStay(Collider other)
	    {
			try
			{
				if(other.CompareTag("ExitLadderBottom") && usingLadder)
	        	{
					if(inputType == InputType.Mobile)
					{
						if(CrossPlatformInputManager.GetButtonDown("B") || (speed <= -0.05f && !enterLadderBottom))
							exitLadderBottom = true;
					}
					else if (Input.GetButtonDown("B") || (speed <= -0.05f && !enterLadderBottom))
						exitLadderBottom = true;
				}

	        	if(other.CompareTag("ExitLadderTop") && usingLadder && !enterLadderTop && speed >= 0.05f)
					exitLadderTop = true; 
			}
			catch (UnityException e)
	        {
	            Debug.LogWarning(e.Message);                    
	        }
	    }

        void CloseApp()
        {
			// Escape quits regardless of lock or testtip. Application.Quit has no effect in the
			// editor.
			if (Input.GetKeyDown(KeyCode.Escape))
            Application.Quit();
        }    	
    }    
}
