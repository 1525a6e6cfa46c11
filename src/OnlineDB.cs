/*
 * Posts forms to a server for a given query type and hands each reply to a callback. DoWebQuery
 * starts a request and queues it; Update polls the queue every frame and, once a request is done,
 * calls its callback with null and false on error, or with the reply split on "&" and true.
 * userData and userDataStr pass through unchanged so a caller can tell its requests apart, and the
 * static helpers pull "NAME=value" pieces out of the split reply.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class OnlineDB : MonoBehaviour {
	public const string animalType = "MonkeyBanana";
	public const int myNum = 5;
	public const string kAppId = "rk83fJq1";
	private const string serverURL = "http://www.ghostserver.example/binturong/server.php?action=";
	public delegate void ParseProps(string[] props, int userData, string userDataStr, bool success);
	public bool doLogging = false;

	// Holds one running web query
	public class WebQuery {
		public bool inProgress;
		public WWW www;
		public string type;
		public ParseProps parseFunc;
		public int userData;
		public string userDataStr;
	}

	private List<WebQuery> activeQueries = new List<WebQuery>();

	/// <summary>
	/// type is appended to serverURL; the WWW request begins when it is constructed and is
	/// afterwards only polled by UpdateWebQueries.
	/// </summary>
	public void DoWebQuery(string type, WWWForm sendVars, ParseProps parseFunc, int userData, string userDataStr) {
		WebQuery query = new WebQuery();
		query.www = new WWW(serverURL+type, sendVars);
		query.type = type;
		query.inProgress = true;
		query.parseFunc = parseFunc;
		query.userData = userData;
		query.userDataStr = userDataStr;
		activeQueries.Add(query);

		if (doLogging) {
			Debug.Log("Run query " + type + " " + activeQueries.Count + ". ");
		}
	}

	// Update is called once per frame
	void Update () {
		UpdateWebQueries();
	}


	void UpdateWebQueries() {
		for (int i = 0; i < activeQueries.Count; i++) {
			if (activeQueries[i].inProgress && activeQueries[i].www.isDone) {
				// Finished queries are dropped by RemoveAll after the loop, so indices stay valid
				// while callbacks run; a query a callback starts is appended, checked later in the
				// same loop, and kept while still in progress.
				activeQueries[i].inProgress = false;

				if(activeQueries[i].www.error != null) {
					print("There was an error running query " + activeQueries[i].type + " : " + activeQueries[i].www.error);
					activeQueries[i].parseFunc(null, activeQueries[i].userData, activeQueries[i].userDataStr, false);
				} else {
					if (doLogging) {
						Debug.Log("Query returned : " + activeQueries[i].www.text);

					}

					ParseQuery(i);
				}

				activeQueries[i].www = null;
			}
		}

		activeQueries.RemoveAll(item => (item.inProgress == false));
	}

	void ParseQuery(int idx) {
		string[] delim = { "&" };
		string[] props = activeQueries[idx].www.text.Split(delim, StringSplitOptions.None);

		// Run the parse function and pass it the props
		activeQueries[idx].parseFunc(props, activeQueries[idx].userData, activeQueries[idx].userDataStr, true);
	}

	// STATIC properties to parse props (i.e. NAME=bobby)
	public static bool GetPropNumberedInt(string prop, string propName, ref int num, ref int iVal, int min, int max) {
		// The single character right after propName is the slot digit and must lie in [min, max);
		// "ID2=45" with "ID", 0 and 3 gives num 2 and iVal 45, while "ID7=45" fails the range
		// test.
		if (prop.StartsWith(propName) && Int32.TryParse(prop.Substring(propName.Length, 1), out num) && num >= min && num < max) {
			int valueStart = prop.IndexOf("=")+1;
			return Int32.TryParse(prop.Substring(valueStart), out iVal);
		}

		return false;
	}

	public static bool GetPropNumberedString(string prop, string propName, ref int num, ref string sVal, int min, int max) {
		if (prop.StartsWith(propName) && Int32.TryParse(prop.Substring(propName.Length, 1), out num) && num >= min && num < max) {
			int valueStart = prop.IndexOf("=")+1;
			sVal = prop.Substring(valueStart);
		
			return true;
		}

		return false;
	}

	public static bool GetPropInt(string prop, string propName, ref int iVal) {
		if (prop.StartsWith(propName)) {
			// With no "=", IndexOf gives -1 so valueStart is 0 and the whole prop is parsed; a
			// failed parse also sets iVal to 0 through the out argument.
			int valueStart = prop.IndexOf("=")+1;
			return Int32.TryParse(prop.Substring(valueStart), out iVal);
		}
		
		return false;
	}

	public static bool GetPropString(string prop, string propName, ref string sVal) {
		if (prop.StartsWith(propName)) {
			int valueStart = prop.IndexOf("=")+1;

			sVal = prop.Substring(valueStart);
			return true;
		}
		
		return false;
	}

	// Helper functions
	public static bool IsSuccessVarSet(string[] props) {
		int iVal = 0;
		
		// Each prop starting with SUCCESS overwrites iVal, so the last one decides; with none the
		// result is false.
		for (int i = 0; i < props.Length; i++) {			
			GetPropInt(props[i], "SUCCESS", ref iVal);
		}
		return iVal!=0;
	}

}
