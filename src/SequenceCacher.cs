/*
 * Holds one process-wide cache of DestructSequence objects keyed by name, reached through the
 * lazily created i. The first non-null sequence stored under a name stays; later SetVoxelSequences
 * calls for that name are ignored. CreateRaw and GetFrameStr turn a sequence into text.
 */
using UnityEngine;
using System.Collections;

public class SequenceCacher 
{
	static SequenceCacher _instance;
	
	Hashtable ObsDestructTable = new Hashtable();
	
	public void SetVoxelSequences(string name, DestructSequence data)
	{
		// The Hashtable indexer yields null for an absent key, so a stored null counts as absent
		// and can later be replaced.
		if(ObsDestructTable[name]!=null)
		{
			return;
		}
		
		ObsDestructTable[name] = data;
	}
	
	public DestructSequence GetVoxelSequences(string name)
	{
		// An unknown name returns whatever the Hashtable gives for a missing key, which is null.
		return (DestructSequence)ObsDestructTable[name];
	}

	public bool HasVoxelSequences(string name)
	{
		return (ObsDestructTable[name] != null);
	}
	

	/// <summary>
	/// Joins frames as "x,y,z,frameIndex,cx,cy,cz," with each frame followed by "|". For example,
	/// frame (1,2,3), index 4 and check (0.5,0,1) gives "1,2,3,4,0.50,0.00,1.00,|".
	/// </summary>
	string CreateRaw(DestructSequence data)
	{
		string raw = string.Empty;

		for(int i=0; i<data.FrameList.Count; i++)
		{
			var frame = data.FrameList[i];

			raw+= GetFrameStr(frame)+"|";
		}

		return raw;
	}

	string GetFrameStr(DestructFrame frame)
	{
		string raw = string.Empty;
		raw += frame.x+",";
		raw += frame.y+",";
		raw += frame.z+",";
		raw += frame.frameIndex+",";
		raw += string.Format("{0:0.00}", frame.Check.x)+",";
		raw += string.Format("{0:0.00}", frame.Check.y)+",";
		raw += string.Format("{0:0.00}", frame.Check.z)+",";

		return raw;
	}

	public static SequenceCacher i
	{
		get
		{
			if(_instance==null)	_instance = new SequenceCacher();
			
			return _instance;
		}
	}
	
}
