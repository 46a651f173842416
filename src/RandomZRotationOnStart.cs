using EvraLio.Functions;
using UnityEngine;

public class RandomZRotationOnStart : MonoBehaviour 
{
	// Use this for initialization
	void Start ()
    {
	}
	
	// Update is called once per frame
	void Update ()
    {
	}
}
