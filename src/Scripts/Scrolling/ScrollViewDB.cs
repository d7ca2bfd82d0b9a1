/*
 * Fills a list with n placeholder objects and assigns each in turn to a scroll view's element,
 * leaving the last one set.
 */
using UnityEngine;
using System.Collections;

public class ScrollViewDB : MonoBehaviour {

	protected ArrayList elementsDb = new ArrayList();
	
	public virtual void CollectElement(ScrollView view){
		foreach( var o in elementsDb ){
			view.element = o;
		}
	}
	
	
	public void CreateBaseDB(int n){
		elementsDb.Clear(); 
		for (int d = 0; d < n; d++) {
			elementsDb.Add( new System.Object() );
		}
	}
}
