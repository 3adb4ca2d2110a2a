/*
 * Records or replays the mech's motion and animator state one frame per text line. In record mode,
 * Update appends the frame delta, position, Euler angles and animator values to a string, which is
 * written to Assets/RecordData.txt when the component is destroyed. In playback mode, Start
 * disables the mech's controllers, rigidbody and collider so the transform can be driven directly.
 * Update then applies at most one line per frame, once each line's recorded delta has passed since
 * the previous line.
 */
using UnityEngine;

using System.IO;
using System.Globalization;

public class ControlRecorder : MonoBehaviour {

	public MechController mech;

	public TextAsset moves;

	public bool recordMode = true;

	private string recordData;
	private int currentLine = 0;

	private string[] lines;

	private float nextDelta;

	private string[] nextData;
	private float lastTime = -1;

	void Start () {
		if(!recordMode){
			// Trimming the final newline keeps Split from producing an empty last line.
			lines = moves.text.TrimEnd('\n').Split('\n');

			mech.enabled = false;
			mech.jumpController.enabled = false;
			mech.moveController.enabled = false;

			// Without the rigidbody and collider, physics cannot push the replayed transform off
			// the recorded path.
			Destroy(mech.rigidbody);
			mech.collider.enabled = false;
		}
	}

	void OnDestroy(){
		if(recordMode){
			using(StreamWriter file = File.CreateText("Assets/RecordData.txt")){
				file.Write(recordData);
			}

		}
	}

	void Update () {
		if(recordMode){
			Vector3 pos = mech.transform.position;
			Vector3 rot = mech.transform.localEulerAngles;

			// Line layout: token 0 is the delta, 1 to 3 the position, 4 to 6 the rotation, then
			// the animator values from GetAnimatorStates.
			recordData += string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3} {4} {5} {6} ", Time.deltaTime, pos.x, pos.y, pos.z, rot.x, rot.y, rot.z) + GetAnimatorStates() + "\n";

		} else {
			if(lastTime + nextDelta< Time.time && currentLine < lines.Length){
				// The line parsed ahead of time on the last step is reused; it is only parsed here
				// on the first frame.
				string[] thisData = nextData;
				if(thisData == null)
					thisData = lines[currentLine].Split(' ');

				mech.transform.position = new Vector3(float.Parse(thisData[1], CultureInfo.InvariantCulture), float.Parse(thisData[2], CultureInfo.InvariantCulture), float.Parse(thisData[3], CultureInfo.InvariantCulture));
				mech.transform.localEulerAngles = new Vector3(float.Parse(thisData[4], CultureInfo.InvariantCulture), float.Parse(thisData[5], CultureInfo.InvariantCulture), float.Parse(thisData[6], CultureInfo.InvariantCulture));
				SetAnimatorStates(float.Parse(thisData[7], CultureInfo.InvariantCulture), float.Parse(thisData[8], CultureInfo.InvariantCulture), thisData[9] == "1", thisData[10] == "1", thisData[11] == "1",
				                  thisData[12] == "1", thisData[13] == "1", thisData[14] == "1",thisData[15] == "1", thisData[16] == "1", thisData[17] == "1", thisData[18] == "1");

				++currentLine;
				// Clamping to the last index avoids reading past the end after the final line; the
				// currentLine check then stops playback.
				nextData = lines[Mathf.Min(currentLine, lines.Length - 1)].Split(' ');
				nextDelta = float.Parse(nextData[0], CultureInfo.InvariantCulture);

				lastTime = Time.time;
			}


		}
	}

	/// <summary>
	/// Two speeds followed by ten flags written as 1 or 0. The double-jump and circuit-enter
	/// markers are cleared after reading, so each one-shot event lands on a single line.
	/// </summary>
	public string GetAnimatorStates(){

		string returnString = string.Empty;

		returnString += mech.mechAnimator.GetFloat("vSpeed").ToString(CultureInfo.InvariantCulture) + " ";
		returnString += mech.mechAnimator.GetFloat("hSpeed").ToString(CultureInfo.InvariantCulture) + " ";
		returnString += mech.mechAnimator.GetBool("HAxis") ? "1 " : "0 ";
		returnString += mech.mechAnimator.GetBool("VAxis") ? "1 " : "0 ";
		returnString += mech.mechAnimator.GetBool("Grounded") ? "1 " : "0 ";
		returnString += mech.mechAnimator.GetBool("TouchingWall") ? "1 " : "0 ";
		returnString += mech.mechAnimator.GetBool("InCircuit") ? "1 " : "0 ";
		returnString += mech.mechAnimator.GetBool("OnLiane") ? "1 " : "0 ";
		returnString += mech.mechAnimator.GetBool("OnBar") ? "1 " : "0 ";
		returnString += mech.mechAnimator.GetBool("OnTrendMill") ? "1 " : "0 ";
		returnString += mech.AnimatorDoubleJumpLast ? "1 " : "0 ";
		returnString += mech.AnimatorCircuitEnterLast ? "1 " : "0 ";

		mech.AnimatorDoubleJumpLast = false;
		mech.AnimatorCircuitEnterLast = false;

		return returnString;
	}

	/// <summary>
	/// Triggers fire only when their flag is set, which mirrors the one-shot markers written during
	/// recording.
	/// </summary>
	public void SetAnimatorStates(float vSpeed, float hSpeed, bool HAxis, bool VAxis, bool Grounded, bool TouchingWall, bool InCircuit, bool OnLiane, bool OnBar, bool OnTrendMill, bool DoubleJump, bool CircuitEnter){
		mech.mechAnimator.SetFloat("vSpeed", vSpeed);
		mech.mechAnimator.SetFloat("hSpeed", hSpeed);
		mech.mechAnimator.SetBool("HAxis", HAxis);
		mech.mechAnimator.SetBool("VAxis", VAxis);
		mech.mechAnimator.SetBool("Grounded", Grounded);
		mech.mechAnimator.SetBool("TouchingWall", TouchingWall);
		mech.mechAnimator.SetBool("InCircuit", InCircuit);
		mech.mechAnimator.SetBool("OnLiane", OnLiane);
		mech.mechAnimator.SetBool("OnBar", OnBar);
		mech.mechAnimator.SetBool("OnTrendMill", OnTrendMill);
		if(DoubleJump)
			mech.mechAnimator.SetTrigger("DoubleJump");
		if(CircuitEnter)
			mech.mechAnimator.SetTrigger("CircuitEnter");
	}


}
