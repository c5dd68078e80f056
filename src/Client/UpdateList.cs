 using UnityEngine;

namespace Seltalia.Client{

/// <summary>
/// A handler for a list that can iterate, and changed while iterating. Warning: The class does not guard against operations that would normally 
/// cause issues during iteration such as adding or sorting of the main list outside of the iteration, or indexing a value after the index was deleted.
/// </summary>
internal class UpdateList<T>{

	bool iterating;
	int itI, itCount;
	
	T current;

	System.Collections.Generic.List<T> list = new System.Collections.Generic.List<T>();//main list
	System.Collections.Generic.List<int> deletes = new System.Collections.Generic.List<int>();//while iterating, writes the index of each list entry to be deleted

	/// <summary>
	/// Initializes a new instance of the <see cref="UpdateList"/> class.
	/// </summary>
	public UpdateList(){
		list = new System.Collections.Generic.List<T>();
		deletes = new System.Collections.Generic.List<int>();
	}

	/// <summary>
	/// Clears this instance. Try to call the Clear outside of a WorkingUpdate function, as it can be slower to remove entries during iteration.
	/// </summary>
	public void Clear(){
		if(!iterating){//not iterating? just clear the list
			list.Clear();
			
		}else{//iterating? Remove each from the end of the list to avoid shifting every list member.
			deletes.Clear();
			// Walks downward so each RemoveAt sees an index that is still valid whichever branch
			// it takes.
			for(int a = list.Count-1; a >= 0; a--){
				RemoveAt(a);
			}
		}
	}
	
	/// <summary>
	/// Same as Linq LastIndexOf, but the find equals function is optimizable now.
	/// </summary>
	public int LastIndexOf(T value){
		return list.WorkingLastIndexOf<T>(value);
	}
	
	/// <summary>
	/// Same as Linq LastIndexOf, but the find equals function is optimizable now.
	/// </summary>
	public int LastIndexOf<U>(U compare, System.Func<T,U,bool> isEqual){
		for(int a = list.Count-1; a >= 0; a--){
			if(isEqual(list[a], compare)){
				return a;
			}
		}
		return -1;
	}
	
	/// <summary>
	/// Adds the specified entry. The entry may persist until either the iteration ends or the Clear function is called.
	/// </summary>
	public void Add(T value){
		list.Add(value);
	}
	
	/// <summary>
	/// Removes the entry at the specified index. If iterating this is marked for deletion when iteration ends.
	/// </summary>
	public void RemoveAt(int index){
		
		//no iteration? just delete
		if(!iterating){
			list.RemoveAtUnsorted(index);
			return;
		}
		
		//past the iteration? add to the delete handler
		if(index < itI)
			deletes.Add(index);
		
		//before the iteration? remove.
		else if(index >= itCount)
			list.RemoveAtUnsorted(index);
		
		//in the middle of the iteration? move the last (unhandled) entry over that one 
		//and take its place. Don't iterate that entry as it's already been handled.
		else{
			// Shrink the pass by one and fill the removed slot with the last entry still due this
			// pass, so that entry is still reached.
			int ind = --itCount;
			list[index] = list[ind];
			list.RemoveAtUnsorted(ind);
			
			// When the current entry is removed, step back one so the next MoveNext reads the
			// entry just moved into this slot.
			itI -= index == itI ? 1 : 0;
		}
	}
	
	/// <summary>
	/// Starts the iteration of the list.
	/// </summary>
	public void StartIteration(){
		
		//in case for some reason the previous iteration wasn't ended.
		if(iterating)
			EndIteration();
		
		iterating = true;
		// Starts at -1 because MoveNext increments before reading, so the first call lands on
		// index 0.
		itI = -1;
		// Only entries present now are walked; anything added during the pass sits at or past
		// itCount and is first reached next pass.
		itCount = list.Count;
		current = default(T);
	}
	
	/// <summary>
	/// Ends the iteration, and executes any deletions.
	/// </summary>
	private void EndIteration(){
		current = default(T);
		iterating = false;
		ExecuteDeletes();
	}
	
	/// <summary>
	/// Executes the deletes.
	/// </summary>
	private void ExecuteDeletes(){
		// Runs the recorded indices from highest to lowest. With deletes {2, 7, 4} the order is 7,
		// 4, 2, so no removal shifts an index still waiting its turn.
		deletes.Sort(InverseInt);
		for(int a = 0; a < deletes.Count; a++)
			list.RemoveAtUnsorted(deletes[a]);
		deletes.Clear();
	}
	
	/// <summary>
	/// Sorts the numbers in reverse to go from the ends of lists first.
	/// </summary>
	private int InverseInt(int one, int two){
		return two.CompareTo(one);
	}
	
	/// <summary>
	/// Moves to the next entry.
	/// </summary>
	public bool MoveNext(){
		// On the last call this ends the pass, so held deletes run as soon as MoveNext returns
		// false.
		if(++itI < itCount){
			current = list[itI];
			return true;
		}
		EndIteration();
		return false;
	}

	/// <summary>
	/// Gets the current entry.
	/// </summary>
	public T Current{
		get{
			return current;
		}
	}
}

}
