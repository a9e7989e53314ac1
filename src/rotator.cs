using UnityEngine;

public class rotator : MonoBehaviour {

    public Vector3 v;




	void Start () {
	}
	
	// Update is called once per frame
	void Update () {

        // v is degrees per second; (0, 30, 0) turns once every 12 s.
        transform.Rotate(v * Time.deltaTime); 
	}
}
