/*
 * Exceptions that report server-side stop conditions: an HTTP failure with its code and message,
 * maintenance with its server data, and review or version-up states whose messages show the
 * current and new version codes taken from BaseSystem.
 */
using UnityEngine;
using System;

public class HttpConnectException : Exception
{
	private long errorCode;
	private string error;

	public HttpConnectException(long errorCode, string error)
    {
    	this.errorCode = errorCode;
    	this.error = error;
    }

	public long GetErrorCode()
	{
		return errorCode;
	}

	/// <summary>
	/// Message returns the string given to the constructor, so the base Exception message is never
	/// used.
	/// </summary>
	public override string Message{
		get{
			return error;
		}
	}
}

public class MaintenanceException : Exception
{
	private Game.Core.Net.BaseResponse.Maintenance data;
	public MaintenanceException(Game.Core.Net.BaseResponse.Maintenance m)
    {
		data = m;
    }
	public Game.Core.Net.BaseResponse.Maintenance GetData()
    {
		return data;
    }
	public override string Message{
		get{
			return "*** メンテ中 ***";
		}
	}
}

public class ReviewStateException : Exception
{
    public ReviewStateException()
    {

    }
    public override string Message
    {
        get
        {
            // The version codes are read each time Message is accessed, not when the exception is
            // created.
            return string.Format("*** 申請中 {0} -> {1} ***", BaseSystem.GetCurrentVersionCode(), BaseSystem.GetNewVersionCode());
        }
    }
}

public class VersionUpException : Exception
{
    public VersionUpException()
    {

    }
    public override string Message
    {
        get
        {
            return string.Format("*** バージョンアップ {0} -> {1} ***", BaseSystem.GetCurrentVersionCode(), BaseSystem.GetNewVersionCode());
        }
    }
}
