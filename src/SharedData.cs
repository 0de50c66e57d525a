/*
 * Keeps each stage's best score and star count, plus the last stage reached, in memory and in two
 * text files under Application.persistentDataPath. InitData must be called to register the single
 * instance, keep its object across scene loads and load the files; Awake does nothing. Scores are
 * read at load, rewritten whole by SaveScore, and rebuilt from a cloud string by
 * ParseStageScoresString. SaveScore also builds the comma-joined text that GetStageScoresString
 * returns. The lobby passes the selected stage number and first-play flag to the next scene
 * through this object.
 */
using UnityEngine;

using System;
using System.IO;

public class SharedData : MonoBehaviour
{
	private static SharedData instance = null;
	
	private int nLastStage;
	private int nSelectedStage;

    private bool bFirstPlay;

    private string strPathScore;
	private string strPathLast;

    private string strStageScores;

    /// <summary>
    /// Stage numbers are 1-based indexes into the arrays below, so valid stages run from 1 to 3000;
    /// any other number throws IndexOutOfRangeException.
    /// </summary>
    private const int CNumMaxStage = 3000;
    private const int CNumMaxScore = 99999;

    private int[] StageScores = new int[CNumMaxStage];
    private int[] StageNumStars = new int[CNumMaxStage];

    void Awake()
    {
    }
	
	/// <summary>
	/// Only the first call registers the instance and reads the files; later calls on any object
	/// only set the frame rate to 60 again.
	/// </summary>
	public void InitData() 
	{
		if (instance == null) {
			instance = this;
			DontDestroyOnLoad(gameObject);

			ReadFilesOrCreateThem();

			Debug.Log("SharedData.InitData() completed");
		}

		Application.targetFrameRate = 60;
	}
	
	public int getStageNum()
	{
		return nSelectedStage;
	}
	
	public void setStageNum(int stageNum)
	{
		nSelectedStage = stageNum;
	}

    public bool isFirstPlay()
    {
        return bFirstPlay;
    }

    public void setFirstPlay(bool bValue)
    {
        bFirstPlay = bValue;
	}

	/// <summary>
	/// Creates an empty score file if none exists, or else loads it, and loads the last stage if
	/// that file exists. Any exception, such as a malformed line, is caught and dropped, leaving in
	/// the arrays whatever was loaded before it.
	/// </summary>
	public void ReadFilesOrCreateThem()
	{
	    try {
			strPathScore = Application.persistentDataPath + "/score";
			strPathLast = Application.persistentDataPath + "/last";
			
			if( !File.Exists(strPathScore) ) {
				StreamWriter sw = File.CreateText(strPathScore);
				sw.Close();
			}
            else
            {
                ReadScores(strPathScore);
			}

			if( File.Exists(strPathLast) ) {
                nLastStage = ReadLast(strPathLast);
            }

		}catch(Exception ) {
		}
		
	}
	
	
	/// <summary>
	/// Each line is "stage score [stars]" split on single spaces. Reading stops at the first line
	/// with fewer than two fields, and stars default to 1 when absent. Returns the file's line
	/// count, not the number of entries applied.
	/// </summary>
	private int	ReadScores(string _pathScore)
	{
		string[] lines = File.ReadAllLines(_pathScore);

		int numScores = lines.Length;
		for(int i=0; i<numScores; ++i) {
			string[] myData = lines[i].Split(' ');
			if( myData.Length < 2 ) {
				break;
			}

			int stageID = int.Parse(myData[0]);
			int stageScore = int.Parse(myData[1]);
            StageScores[stageID-1] = stageScore;

            int numStar = 1;
            if ( (myData.Length == 3) && (myData[2] != null) )
            {
                numStar = int.Parse(myData[2]);
            }
            StageNumStars[stageID-1] = numStar;
		}

		return numScores;
	}

	/// <summary>
	/// The file holds the last stage number on its first line.
	/// </summary>
	private int	ReadLast(string _pathLast)
	{
		string[] lines = File.ReadAllLines(_pathLast);
		int lastStageID = int.Parse(lines[0]);
		return lastStageID;
	}

	/// <summary>
	/// force_write skips the higher-score check. The whole file is then rewritten from every stage
	/// with a nonzero score, and strStageScores is rebuilt as the same lines joined by commas:
	/// stages 1 and 2 give "1 320 3,2 150 2".
	/// </summary>
	public void SaveScore(int stage, int score, int numstar, bool force_write=false)
	{
		// Save score only if it has higher score
		if (!force_write && (score <= StageScores[stage-1]))
			return;

		StageScores[stage-1] = score;
		StageNumStars[stage-1] = numstar;
        
		bool bFirst = true;
		try {
			StreamWriter sw = File.CreateText(strPathScore);
			strStageScores = string.Empty;
			for(int i=0; i<CNumMaxStage; ++i) {
				if(StageScores[i]==0) {
					continue;
				}

				// Save score using file
				string s = "" + (i+1) + " " + StageScores[i] + " " + StageNumStars[i];
				sw.WriteLine(s);

				// Save Scores 문자열 구성.... 예:"1 32323,2 323,..."
				if (bFirst)
				{
					strStageScores += s;
					bFirst = false;
				}
				else
				{
					strStageScores += ("," + s);
				}
			}
			sw.Close();
		}catch(Exception) {
		}

		Debug.Log("SaveScore:"+strStageScores);
	}
	
	
	/// <summary>
	/// The stored last stage only increases; a value at or below it is ignored.
	/// </summary>
	public void SaveLast(int last)
	{
		try {
            if (last <= nLastStage)
                return;

            nLastStage = last;
			File.WriteAllText(strPathLast, "" + last);
		}catch(Exception) {

		}
	}
	
	public int GetScore(int stage, ref int numstar)
	{
		numstar = StageNumStars[stage-1];
		return StageScores[stage-1];
	}
	
	public int GetLast()
	{
		return nLastStage;
	}

    /// <summary>
    /// Sums stars over stages 1 to nLastStage only.
    /// </summary>
    public int GetTotalNumStar()
    {
        int count = 0;
        for (int s=1; s<=nLastStage; ++s)
        {
            count += StageNumStars[s-1];
        }
        return count;
    }

    // FUNCTION FOR FIREBASE CLOUD DATA SAVE & RESTORE !!!!
    public string GetStageScoresString()
    {
        // Holds the text built by the last SaveScore rewrite; before any rewrite in this session
        // it is null.
        return strStageScores;
    }

    /// <summary>
    /// Reloads the files, then overwrites the arrays from a comma-separated list in the SaveScore
    /// format. The last parsed entry, not the highest stage, then goes to SaveLast and to a forced
    /// SaveScore, which rewrites the score file with every loaded stage. For "1 320 3,2 150", stage
    /// 2 gets 150 and 1 star, and the last stage becomes 2 if that is higher than before. Returns
    /// the number of comma-separated pieces, including any after an entry that stops parsing.
    /// </summary>
    public int ParseStageScoresString(string strSS)
    {
        // At first
        ReadFilesOrCreateThem();

        // parsing
        string[] strEachStageScoreString = strSS.Split(',');
        int arrayLength = strEachStageScoreString.Length;

        int nStage = 0;
        int nScore = 0;
        int nNumStar = 0;

        // Update Scores
        for (int i = 0; i < arrayLength; ++i)
        {
            string[] myData = strEachStageScoreString[i].Split(' ');
            if (myData.Length < 2)
            {
                break;
            }

            nStage = int.Parse(myData[0]);
            nScore = int.Parse(myData[1]);
            StageScores[nStage - 1] = nScore;

            nNumStar = 1;
            if ((myData.Length == 3) && (myData[2] != null))
            {
                nNumStar = int.Parse(myData[2]);
            }

            StageNumStars[nStage - 1] = nNumStar;
        }

        if (nStage > 0)
        {
            // Update Last
            SaveLast(nStage);

            // Save Score
            SaveScore(nStage, nScore, nNumStar, true);

            Debug.Log("parse stage score, stage:" + nStage);
        }

		return arrayLength;
	}
}
