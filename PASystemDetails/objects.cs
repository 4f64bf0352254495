namespace PASystemDetails
{
    //Disk Drive Information class
    public class DriveInfomation
    {
        /// <summary>
        /// Kept as a string, so the index is never checked or parsed as a number.
        /// </summary>
        public string index;
        public string status;
    };
    //CPU Information class
    public class CPUInfomation
    {
        public string name;
        /// <summary>
        /// Nullable so a missing core count stays null instead of reading as zero.
        /// </summary>
        public uint? number_of_cores;
        /// <summary>
        /// Nullable so a missing clock speed stays null instead of reading as zero.
        /// </summary>
        public uint? max_clock_speed;
        public string processor_id;
        public string device_id;
        public string complete_code;
    }
    //Installed APP Class
    public class AppInventory
    {
        public string display_name;
        public string display_version;
        public string install_location;
        public string publisher;
        public string install_date;
    }
}
