/*
 * On a left mouse click, loads the scene named in nextScene, first creating a persistent object
 * named NoT when saveGameB is true.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
public class Tutorial : MonoBehaviour {
	public string nextScene;
	public bool saveGameB;
	void Update(){
		if(Input.GetMouseButtonDown(0)){
			if(saveGameB == true){
			stopFromTutorialRepeat();
			}
			SceneManager.LoadScene(nextScene);
		}
	}
	void stopFromTutorialRepeat(){
		GameObject NoT = Instantiate(new GameObject());
		NoT.name = "NoT";
		// Keeps NoT alive through the LoadScene call that follows and any later scene loads.
		DontDestroyOnLoad(NoT);
	}
}
