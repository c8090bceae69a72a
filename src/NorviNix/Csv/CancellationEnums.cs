namespace NorviNix.Csv {
	///<summary>Action to take when an unescaped quote is found in a field.</summary>
	public enum ParseErrorAction {
		///<summary>Raise an Error event.</summary>
		RaiseEvent = 0,
		/// <summary>Ignore the offending line and go on to the next.</summary>
		AdvanceToNextLine = 1,
		/// <summary>Throw an exception on parsing errors.</summary>
		ThrowException = 2
	}
	///<summary> Action to take when a field is missing from a line.</summary>
    public enum MissingFieldAction
    {
        /// <summary>Signal a parse error.</summary>
        ParseError = 0,
        /// <summary>Replace with an empty String.</summary>
        ReplaceByEmpty =1,
        /// <summary>Replace with null.</summary>
        ReplaceByNull = 2
    }    
}
