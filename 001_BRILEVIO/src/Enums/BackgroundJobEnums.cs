namespace BRILEVIO.Enums{

    /// <summary>
    /// No explicit numbers, so DoubleBooking is 0 and is also the value an unset field gets.
    /// </summary>
    public enum BookingCalendarBookingStatus
	{
		DoubleBooking,
		DeletedOnWellaVex,
		DeletedOnHK,
		AddToWellaVexSucceeded,
		AddToWellaVexFailed,
		UpdateToWellaVexSucceeded,
		UpdateToWellaVexFailed,

		// What the till service's SetBooking reports for one booking.
		New,
		Error,
		Updated,
		Ignored,
		Unknown,
		Deleted
	}

    /// <summary>
    /// NoAction is 0, which is the default for an unset field.
    /// </summary>
    public enum BookingCalendarResourceScheduleAction
	{
		NoAction,
		Inserted,
		Updated,
		Deleted,

		// The till service's names for the same actions.
		None = NoAction,
		Insert = Inserted,
		Update = Updated,
		Delete = Deleted
	}
}
