/*
 * Component nesting a struct of int and float arrays, each paired with a size field, plus a bool.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class FileUtilities : MonoBehaviour {
	public struct TestStruct {
		public Int32[] testValues;
		public Int32 testValueSize;
		public Single[] testValues2;
		public Int32 testValues2Size;
		public Boolean testValueBool;
	}
}
