/*
 * Holds one device reading and rolls raw device counters into per-period energy buckets. ECMData
 * is a read-only snapshot. Its numeric fields start at -1 and its date at DateTime.MinValue to
 * mark values never supplied, and ContainsData tests those markers. Accumalator keeps two parallel
 * bucket arrays, non-polarized and polarized, sized by an a_time_frame. Callers may seed it with
 * Init and Set, then feed it raw counters through Update, which adds each reading's difference
 * from the previous one into the slot for the current minute, hour, day, month or year. For the
 * minute, hour, day and month frames it starts fresh arrays when the period rolls over;
 * ECMResources lazily loads bitmap resources, and the enums name the bucket periods and logging
 * levels.
 */
using System;

namespace ECMServer
{
    /// <summary>
    /// Fields are assigned only in the constructors and read through getters, so an instance does
    /// not change after it is built; one overload fills the main channels only, the other adds the
    /// aux channels.
    /// </summary>
    public class ECMData : ICloneable
    {
        /// <summary>
        /// Defaults to 0 rather than -1, and ContainsData does not consult it.
        /// </summary>
        private int m_device_id;
        /// <summary>
        /// DateTime.MinValue here, and -1 on the numeric fields below, mark a value that no
        /// constructor argument has supplied.
        /// </summary>
        private DateTime m_log_date = DateTime.MinValue;
        private int m_channel1_watts = -1;
        private int m_channel2_watts = -1;
        private int m_aux1_watts = -1;
        private int m_aux2_watts = -1;
        private int m_aux3_watts = -1;
        private int m_aux4_watts = -1;
        private int m_aux5_watts = -1;
        private double m_channel1_kw_hours = -1;
        private double m_channel2_kw_hours = -1;
        private double m_volts = -1;
        private double m_channel1_amps = -1;
        private double m_channel2_amps = -1;
        private long m_channel1_accumulated_watt_second = -1;
        private long m_channel2_accumulated_watt_second = -1;
        private long m_channel1_accumulated_watt_second_static = -1;
        private long m_channel2_accumulated_watt_second_static = -1;
        private long m_seconds = -1;
        private long m_channel1_accumulated_watt_second_polarized = -1;
        private long m_channel2_accumulated_watt_second_polarized = -1;
        private long m_channel1_accumulated_watt_second_static_polarized = -1;
        private long m_channel2_accumulated_watt_second_static_polarized = -1;
        private long m_aux1_accumulated_watt_second = -1;
        private long m_aux2_accumulated_watt_second = -1;
        private long m_aux3_accumulated_watt_second = -1;
        private long m_aux4_accumulated_watt_second = -1;
        private long m_aux5_accumulated_watt_second = -1;
        private long m_aux5_DC_volts = -1;
        /// <summary>
        /// Polarity fields also use -1 as the unset marker.
        /// </summary>
        private int m_channel1_polarity = -1;
        private int m_channel2_polarity = -1;

        /// <summary>
        /// Leaves every field at its unset marker, so ContainsData returns false for an instance
        /// built this way.
        /// </summary>
        public ECMData() { }
        /// <summary>
        /// Main-channel form: the aux watt, aux counter and aux5 DC voltage fields are not assigned
        /// and keep -1.
        /// </summary>
        public ECMData(int id, DateTime pLogDate, int pChannel1Watts, int pChannel2Watts, double pChannel1AccumulatedKilowattHours, double pChannel2AccumulatedKilowattHours, double pVolts, double pChannel1Amperage, double pChannel2Amperage, long pChannel1_accumulated_watt_second, long pChannel2_accumulated_watt_second, long pChannel1_accumulated_watt_secondStatic, long pChannel2_accumulated_watt_secondStatic, long pSeconds, long pChannel1_accumulated_watt_secondPolarized, long pChannel2_accumulated_watt_secondPolarized, long pChannel1_accumulated_watt_secondStaticPolarized, long pChannel2_accumulated_watt_secondStaticPolarized, int pChannel1Polarity, int pChannel2Polarity)
        {
            m_device_id = id;
            m_log_date = pLogDate;
            m_channel1_watts = pChannel1Watts;
            m_channel2_watts = pChannel2Watts;
            m_channel1_kw_hours = pChannel1AccumulatedKilowattHours;
            m_channel2_kw_hours = pChannel2AccumulatedKilowattHours;
            m_volts = pVolts;
            m_channel1_amps = pChannel1Amperage;
            m_channel2_amps = pChannel2Amperage;
            m_channel1_accumulated_watt_second=pChannel1_accumulated_watt_second;
            m_channel2_accumulated_watt_second=pChannel2_accumulated_watt_second;
            m_channel1_accumulated_watt_second_static = pChannel1_accumulated_watt_secondStatic;
            m_channel2_accumulated_watt_second_static = pChannel2_accumulated_watt_secondStatic;
            m_seconds = pSeconds;
            m_channel1_accumulated_watt_second_polarized = pChannel1_accumulated_watt_secondPolarized;
            m_channel2_accumulated_watt_second_polarized = pChannel2_accumulated_watt_secondPolarized;
            m_channel1_accumulated_watt_second_static_polarized = pChannel1_accumulated_watt_secondStaticPolarized;
            m_channel2_accumulated_watt_second_static_polarized = pChannel2_accumulated_watt_secondStaticPolarized;
            m_channel1_polarity = pChannel1Polarity;
            m_channel2_polarity = pChannel2Polarity;
        }

        /// <summary>
        /// Full form that also fills the five aux channels and the aux5 DC voltage; arguments
        /// follow the field declaration order.
        /// </summary>
        public ECMData(int id, DateTime pLogDate, int pChannel1Watts, int pChannel2Watts, int pAux1Watts, int pAux2Watts, int pAux3Watts, int pAux4Watts, int pAux5Watts, double pChannel1AccumulatedKilowattHours, double pChannel2AccumulatedKilowattHours, double pVolts, double pChannel1Amperage, double pChannel2Amperage, long pChannel1_accumulated_watt_second, long pChannel2_accumulated_watt_second, long pChannel1_accumulated_watt_secondStatic, long pChannel2_accumulated_watt_secondStatic, long pSeconds, long pChannel1_accumulated_watt_secondPolarized, long pChannel2_accumulated_watt_secondPolarized, long pChannel1_accumulated_watt_secondStaticPolarized, long pChannel2_accumulated_watt_secondStaticPolarized, long pAux1_accumulated_watt_second, long pAux2_accumulated_watt_second, long pAux3_accumulated_watt_second, long pAux4_accumulated_watt_second, long pAux5_accumulated_watt_second, long pAux5DCVolts, int pChannel1Polarity, int pChannel2Polarity)
        {
            m_device_id = id;
            m_log_date = pLogDate;
            m_channel1_watts = pChannel1Watts;
            m_channel2_watts = pChannel2Watts;

            m_aux1_watts = pAux1Watts;
            m_aux2_watts = pAux2Watts;
            m_aux3_watts = pAux3Watts;
            m_aux4_watts = pAux4Watts;
            m_aux5_watts = pAux5Watts;

            m_channel1_kw_hours = pChannel1AccumulatedKilowattHours;
            m_channel2_kw_hours = pChannel2AccumulatedKilowattHours;
            m_volts = pVolts;
            m_channel1_amps = pChannel1Amperage;
            m_channel2_amps = pChannel2Amperage;
            m_channel1_accumulated_watt_second = pChannel1_accumulated_watt_second;
            m_channel2_accumulated_watt_second = pChannel2_accumulated_watt_second;
            m_channel1_accumulated_watt_second_static = pChannel1_accumulated_watt_secondStatic;
            m_channel2_accumulated_watt_second_static = pChannel2_accumulated_watt_secondStatic;
            m_seconds = pSeconds;
            m_channel1_accumulated_watt_second_polarized = pChannel1_accumulated_watt_secondPolarized;
            m_channel2_accumulated_watt_second_polarized = pChannel2_accumulated_watt_secondPolarized;
            m_channel1_accumulated_watt_second_static_polarized = pChannel1_accumulated_watt_secondStaticPolarized;
            m_channel2_accumulated_watt_second_static_polarized = pChannel2_accumulated_watt_secondStaticPolarized;
            
            m_aux1_accumulated_watt_second = pAux1_accumulated_watt_second;
            m_aux2_accumulated_watt_second = pAux2_accumulated_watt_second;
            m_aux3_accumulated_watt_second = pAux3_accumulated_watt_second;
            m_aux4_accumulated_watt_second = pAux4_accumulated_watt_second;
            m_aux5_accumulated_watt_second = pAux5_accumulated_watt_second;
            m_aux5_DC_volts = pAux5DCVolts;

            m_channel1_polarity = pChannel1Polarity;
            m_channel2_polarity = pChannel2Polarity;
        }
        /// <summary>
        /// True when at least one of the listed fields differs from its unset marker; aux, polarity
        /// and device id fields are not part of the test. Example: a default instance gives false,
        /// while one built with Channel1Watts 0 gives true because 0 &gt; -1.
        /// </summary>
        public bool ContainsData
        {
            // Added this for the case of no data loaded, so only 1 set of 0's in the chart occur!
            get
            {
                // The non-short-circuit | evaluates every comparison, but with no side effects in
                // the operands the result equals that of ||.
                if (m_log_date > DateTime.MinValue |
                    m_channel1_watts > -1 |
                    m_channel2_watts > -1 |
                    m_channel1_kw_hours > -1 |
                    m_channel2_kw_hours > -1 |
                    m_volts > -1 |
                    m_channel1_amps > -1 |
                    m_channel2_amps > -1 |
                    m_channel1_accumulated_watt_second > -1 |
                    m_channel2_accumulated_watt_second > -1 |
                    m_channel1_accumulated_watt_second_static > -1 |
                    m_channel2_accumulated_watt_second_static > -1 |
                    m_seconds > -1 |
                    m_channel1_accumulated_watt_second_polarized > -1 |
                    m_channel2_accumulated_watt_second_polarized > -1 |
                    m_channel1_accumulated_watt_second_static_polarized > -1 |
                    m_channel2_accumulated_watt_second_static_polarized > -1
                )
                    return true;
                else
                    return false;
            }
        }

        public int DeviceID { get { return m_device_id; } }
        public DateTime LogDate { get { return m_log_date; } }
        public int Channel1Watts { get { return m_channel1_watts; } }
        public int Channel2Watts { get { return m_channel2_watts; } }

        public int Aux1Watts { get { return m_aux1_watts; } }
        public int Aux2Watts { get { return m_aux2_watts; } }
        public int Aux3Watts { get { return m_aux3_watts; } }
        public int Aux4Watts { get { return m_aux4_watts; } }
        public int Aux5Watts { get { return m_aux5_watts; } }

        public double Channel1AccumulatedKilowattHours { get { return m_channel1_kw_hours; } }
        public double Channel2AccumulatedKilowattHours { get { return m_channel2_kw_hours; } }
        public double Volts { get { return m_volts; } }
        public double Channel1Amperage { get { return m_channel1_amps; } }
        public double Channel2Amperage { get { return m_channel2_amps; } }
        public long Channel1AccumulatedWattSecond { get { return m_channel1_accumulated_watt_second; } }
        public long Channel2AccumulatedWattSecond { get { return m_channel2_accumulated_watt_second; } }
        public long Channel1AccumulatedWattSecondStatic { get { return m_channel1_accumulated_watt_second_static; } }
        public long Channel2AccumulatedWattSecondStatic { get { return m_channel2_accumulated_watt_second_static; } }
        public long Seconds { get { return m_seconds; } }
        public long Channel1AccumulatedWattSecondPolarized { get { return m_channel1_accumulated_watt_second_polarized; } }
        public long Channel2AccumulatedWattSecondPolarized { get { return m_channel2_accumulated_watt_second_polarized; } }
        public long Channel1AccumulatedWattSecondStaticPolarized { get { return m_channel1_accumulated_watt_second_static_polarized; } }
        public long Channel2AccumulatedWattSecondStaticPolarized { get { return m_channel2_accumulated_watt_second_static_polarized; } }

        public long Aux1AccumulatedWattSecond { get { return m_aux1_accumulated_watt_second; } }
        public long Aux2AccumulatedWattSecond { get { return m_aux2_accumulated_watt_second; } }
        public long Aux3AccumulatedWattSecond { get { return m_aux3_accumulated_watt_second; } }
        public long Aux4AccumulatedWattSecond { get { return m_aux4_accumulated_watt_second; } }
        public long Aux5AccumulatedWattSecond { get { return m_aux5_accumulated_watt_second; } }
        public long Aux5DCVoltage { get { return m_aux5_DC_volts; } }

        public int Channel1Polarity { get { return m_channel1_polarity; } }
        public int Channel2Polarity { get { return m_channel2_polarity; } }

        /// <summary>
        /// MemberwiseClone copies every field, and all of them are value types, so the copy shares
        /// no state with the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    /*
        Helper class to store accumultor values
    */
    public class Accumalator
    {
        /// <summary>
        /// seconds, watts and watts_p hold the differences computed by the most recent Update call.
        /// </summary>
        private long seconds;
        private long watts;
        private long watts_p;

        /// <summary>
        /// Counter values of the latest reading (or of Init); subtracted from the next raw
        /// reading.
        /// </summary>
        private long start_seconds;
        private long start_watts;
        private long start_watts_p;
        
        /// <summary>
        /// Time of the latest Update, or the value given to Init or the constructor; compared with
        /// the current time to decide whether the period has rolled over.
        /// </summary>
        private DateTime last_update;

        /// <summary>
        /// Per-period buckets, power_n for non-polarized and power_p for polarized energy; they
        /// stay null when the constructor gets a frame outside the enum.
        /// </summary>
        private double[] power_n;
        private double[] power_p;

        public a_time_frame Type { get { return this.length; } }
        public string Channel { get { return this.channel; } }
        /// <summary>
        /// The S-prefixed getters expose the start counters that the next Update subtracts.
        /// </summary>
        public long SSeconds { get { return this.start_seconds; } }
        public long SWatts { get { return this.start_watts; } }
        public long SPWatts { get { return this.start_watts_p; } }
        /// <summary>
        /// Base year for A_YEAR slot indices, taken from the clock at construction or replaced by
        /// Init.
        /// </summary>
        public int Year { get { return this.year; } }
        public DateTime LastUpdate { get { return this.last_update; } }
        /// <summary>
        /// Set only by Init, and only when all three counters passed to it are positive.
        /// </summary>
        public bool Initialized { get { return this.initialized; } }

        /// <summary>
        /// Matches the array length the constructor allocates for each frame; 0 for an unknown
        /// frame, which has no arrays at all.
        /// </summary>
        public int Count
        {
            get
            {
                switch (this.length)
                {
                    case a_time_frame.A_MINUTE:
                        return 60;
                    case a_time_frame.A_HOUR:
                        return 24;
                    case a_time_frame.A_DAY:
                        return 31;
                    case a_time_frame.A_MONTH:
                        return 12;
                    case a_time_frame.A_YEAR:
                        return 10;
                    default:
                        return 0;
                }
            }
        }

        /// <summary>
        /// Fixed at construction; selects the array size and the rollover rule in both Set and
        /// Update.
        /// </summary>
        private a_time_frame length;
        private int year;
        /// <summary>
        /// Stored as given and only returned through Channel.
        /// </summary>
        private string channel;
        
        private bool initialized;

        /// <summary>
        /// Allocates zeroed buckets for the frame and takes the current time and year as last
        /// update and base year; start counters stay 0 and initialized stays false until Init.
        /// </summary>
        public Accumalator(a_time_frame l, string c)
        {
            this.length = l;
            this.channel = c;
            this.last_update = DateTime.Now;
            this.year = System.DateTime.Now.Year;
            this.initialized = false;

            switch( l )
            {
                case a_time_frame.A_MINUTE:
                    this.power_n = new double[60];
                    this.power_p = new double[60];
                    break;
                case a_time_frame.A_HOUR:
                    this.power_n = new double[24];
                    this.power_p = new double[24];
                    break;
                case a_time_frame.A_DAY:
                    this.power_n = new double[31];	//	max possible
                    this.power_p = new double[31];	//	max possible
                    break;
                case a_time_frame.A_MONTH:
                    this.power_n = new double[12];
                    this.power_p = new double[12];
                    break;
                case a_time_frame.A_YEAR:
                    this.power_n = new double[10];    //	for 10 years
                    this.power_p = new double[10];    //	for 10 years
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Replaces the start counters, last update and base year without touching the bucket
        /// arrays. initialized becomes true only if sec, w and p are all above zero; a zero or
        /// negative value leaves the flag as it was.
        /// </summary>
        public void Init(long sec, long w, long p, DateTime lu, int y)
        {
            this.start_seconds = sec;
            this.start_watts = w;
            this.start_watts_p = p;
            this.last_update = lu;
            this.year = y;
            if (sec > 0 && w > 0 && p > 0)
                this.initialized = true;
        }

        /// <summary>
        /// Stores the caller's array references, not copies, so later Updates write into those
        /// arrays. It then swaps in fresh zeroed arrays if the current period differs from
        /// last_update's. Example: an A_HOUR accumulator whose last_update is on an earlier day
        /// gets new 24-slot arrays, while one updated today keeps the passed arrays. Call Init
        /// first so last_update holds the stored time rather than the construction time, which
        /// would never trigger a reset.
        /// </summary>
        public void Set(double[] ppower_n, double[] ppower_p)
        {
            this.power_n = ppower_n;
            this.power_p = ppower_p;

            switch (length)
            {
                case a_time_frame.A_MINUTE:
                    DateTime curr_min = DateTime.Now;

                    // Only the hour number is compared, so a last update at the same hour on
                    // another day does not clear the minutes; the other frames likewise compare
                    // one date part.
                    if (this.last_update.Hour != curr_min.Hour)
                    {
                        this.power_n = new double[60];
                        this.power_p = new double[60];
                    }
                    break;
                case a_time_frame.A_HOUR:
                    DateTime curr_hour = DateTime.Now;

                    if (this.last_update.Day != curr_hour.Day)
                    {
                        // new day, reinit
                        this.power_n = new double[24];
                        this.power_p = new double[24];
                    }
                    break;
                case a_time_frame.A_DAY:
                    DateTime curr_d = DateTime.Now;

                    // Month number alone decides, matching the rule Update uses.
                    if (this.last_update.Month != curr_d.Month)
                    {
                        // new month
                        this.power_n = new double[31];     // reallocate for days in months
                        this.power_p = new double[31];     // reallocate for days in months
                    }
                    break;
                case a_time_frame.A_MONTH:
                    DateTime curr_month = DateTime.Now;

                    if (this.last_update.Year != curr_month.Year)
                    {
                        // new year
                        this.power_n = new double[12];     // reallocate for month
                        this.power_p = new double[12];     // reallocate for month
                    }
                    break;
                case a_time_frame.A_YEAR:
                    // Year buckets are never reset here; the passed arrays are kept as they are.
                    break;
                default:
                    // not supported
                    break;
            }
        }

        /// <summary>
        /// Returns the live array, not a copy; changes made by the caller show up in later Updates
        /// and the reverse.
        /// </summary>
        public double[] GetNonPolarized()
        {
            return this.power_n;
        }

        /// <summary>
        /// Also the live array, like GetNonPolarized.
        /// </summary>
        public double[] GetPolarized()
        {
            return this.power_p;
        }

        /// <summary>
        /// s, w and p are raw running counters from the device. The bucket gets the difference from
        /// the start values, which then move to this reading, so each call adds only the new energy.
        /// </summary>
        public void Update(long s, long w, long p)
        {
            // One clock reading serves the rollover test, the slot index and last_update, so all
            // three agree even if the call straddles a boundary.
            DateTime curr_time = DateTime.Now;

            // A raw seconds value below the start value is treated as a wrapped counter. Example:
            // start 0x00FFFFF0 and s 0x10 give 0x01000000 - 0x00FFFFF0 + 0x10 = 0x20.
            if (s < this.start_seconds)
            {
                //	overlow observed
                this.seconds = 0x01000000 - this.start_seconds + s;
            }
            else
            {
                //	normal accumulation	
                this.seconds = s - this.start_seconds;
            }

            //	power accumulator
            this.watts = w - this.start_watts;
            // w and p get no wrap adjustment: a raw value below its start gives a negative
            // difference, which then lowers the bucket.
            this.watts_p = p - this.start_watts_p;

            // Each frame picks a slot from the current time. It either adds the difference to that
            // slot or, when the period changed since last_update, starts fresh arrays and stores
            // the difference there. Example: A_HOUR with start_watts 5000 and w 5300 at 14:20 on
            // the same day adds 300 to power_n[14].
            switch (length)
            {
                case a_time_frame.A_MINUTE:
                    // assumes one interval per minute for now
                    if (this.last_update.Hour != curr_time.Hour)
                    {
                        // new hour, reinit minutes
                        this.power_n = new double[60];
                        this.power_p = new double[60];

                        // Plain assignment is enough because the arrays were just zeroed; Minute
                        // runs 0 to 59, matching the 60 slots.
                        this.power_n[curr_time.Minute] = this.watts;
                        this.power_p[curr_time.Minute] = this.watts_p;

                        this.start_seconds = s;
                        this.start_watts = w;
                        this.start_watts_p = p;
                    }
                    else
                    {
                        // same hour, accumulate at minute
                        this.power_n[curr_time.Minute] += this.watts;
                        this.power_p[curr_time.Minute] += this.watts_p;
                    }
                    break;
                case a_time_frame.A_HOUR:
                    if (this.last_update.Day != curr_time.Day)
                    {
                        // new day, reinit hours
                        this.power_n = new double[24];    // reallocate for 24 hours
                        this.power_p = new double[24];    // reallocate for 24 hours

                        // Hour runs 0 to 23, matching the 24 slots.
                        this.power_n[curr_time.Hour] = this.watts;
                        this.power_p[curr_time.Hour] = this.watts_p;

                        this.start_seconds = s;
                        this.start_watts = w;
                        this.start_watts_p = p;
                    }
                    else
                    {
                        // same day, accumulate at hour
                        this.power_n[curr_time.Hour] += this.watts;
                        this.power_p[curr_time.Hour] += this.watts_p;
                    }
                    break;
                case a_time_frame.A_DAY:
                    if (this.last_update.Month != curr_time.Month)
                    {
                        // new month, reinit days
                        this.power_n = new double[31];    // reallocate for days in months
                        this.power_p = new double[31];    // reallocate for days in months

                        // Day runs 1 to 31, so Day - 1 indexes slots 0 to 30; in shorter months
                        // the trailing slots stay at zero.
                        this.power_n[curr_time.Day - 1] = this.watts;
                        this.power_p[curr_time.Day - 1] = this.watts_p;

                        this.start_seconds = s;
                        this.start_watts = w;
                        this.start_watts_p = p;
                    }
                    else
                    {
                        // same month, accumulate at days
                        this.power_n[curr_time.Day - 1] += this.watts;
                        this.power_p[curr_time.Day - 1] += this.watts_p;
                    }
                    break;
                case a_time_frame.A_MONTH:
                    if (this.last_update.Year != curr_time.Year)
                    {
                        // new year
                        this.power_n = new double[12];     // reallocate for month
                        this.power_p = new double[12];     // reallocate for month

                        // Month - 1 maps months 1 to 12 onto slots 0 to 11.
                        this.power_n[curr_time.Month - 1] = this.watts;
                        this.power_p[curr_time.Month - 1] = this.watts_p;

                        this.start_seconds = s;
                        this.start_watts = w;
                        this.start_watts_p = p;
                    }
                    else
                    {
                        // same year
                        this.power_n[curr_time.Month - 1] += this.watts;
                        this.power_p[curr_time.Month - 1] += this.watts_p;
                    }
                    break;
                // There is no rollover check here. Once the year offset passes 9 the index falls
                // outside the 10-slot arrays and the write throws IndexOutOfRangeException, and a
                // current year earlier than the base year gives a negative index that throws the
                // same way.
                case a_time_frame.A_YEAR:
                    // Index is years since the base year: 0 for the base year up to 9.
                    this.power_n[curr_time.Year - this.year] += this.watts;
                    this.power_p[curr_time.Year - this.year] += this.watts_p;
                    break;
                default:
                    // not supported
                    break;
            }

            // Set after the switch so the next call compares against this reading's time for
            // rollover, and takes its difference from this reading's counters.
            this.last_update = curr_time;
            this.start_seconds = s;
            this.start_watts = w;
            this.start_watts_p = p;
        }

    };

    /// <summary>
    /// Strongly typed access to the ECMServer.ECMResources resource set in this assembly; every
    /// lookup goes through the static ResourceManager property.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ECMResources
    {
        /// <summary>
        /// Built on first access to ResourceManager and reused afterwards.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        /// <summary>
        /// Null until Culture is set; passed to every GetObject call below.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal ECMResources() { }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // Creates the manager on first use only; later calls return the stored instance.
                if (object.ReferenceEquals(resourceMan, null))
                {
                    // The base name must match the embedded resource's namespace-qualified name,
                    // or lookups through this manager fail.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ECMServer.ECMResources", typeof(ECMResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap ConnectToolStripButton
        {
            get
            {
                // GetObject returns null for a name it does not find, and the cast then yields
                // null; an object that is not a Bitmap makes the cast throw InvalidCastException.
                object obj = ResourceManager.GetObject("ConnectToolStripButton", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap DisableRealtimeToolStripButton
        {
            get
            {
                // Same lookup and cast pattern as ConnectToolStripButton.
                object obj = ResourceManager.GetObject("DisableRealtimeToolStripButton", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap DisconnectToolStripButton
        {
            get
            {
                // Same lookup and cast pattern as ConnectToolStripButton.
                object obj = ResourceManager.GetObject("DisconnectToolStripButton", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap EnableRealtimeToolStripButton
        {
            get
            {
                // Same lookup and cast pattern as ConnectToolStripButton.
                object obj = ResourceManager.GetObject("EnableRealtimeToolStripButton", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap logo
        {
            get
            {
                // Same lookup and cast pattern as ConnectToolStripButton.
                object obj = ResourceManager.GetObject("logo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}

namespace ECMServer
{
    /// <summary>
    /// Implicit values 0 to 4 in declaration order; Accumalator gives them 60, 24, 31, 12 and 10
    /// slots respectively.
    /// </summary>
    public enum a_time_frame
    {
        A_MINUTE,
        A_HOUR,
        A_DAY,
        A_MONTH,
        A_YEAR
    }; 

    /// <summary>
    /// Explicit values rise from 0 to 4 as the level of detail grows.
    /// </summary>
    public enum DebugLevel
    {
        None = 0,
        ErrorsOnly = 1,
        Information = 2,
        Verbose = 3,
        VeryVerbose = 4,
    }
}
