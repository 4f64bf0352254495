/*
 * Plain field holders for host health data: CPU, memory and storage elements each carry a name,
 * status key and summary, while a numeric sensor adds units, type and a nullable reading.
 */
using System;
using VMWareClient.Vim25Api; 

namespace VMWareClient
{
    public class CPUHealthStatus
    {
        public string m_name;
        public string m_status_key;
        public string m_status_summary;
    }

    public class MemoryHealthStatus
    {
        public string m_name;
        public string m_status_key;
        public string m_status_summary;
    }

    public class StorageHealthStatus
    {
        public string m_name;
        public string m_status_key;
        public string m_status_summary;
    }

    public class NumericSensorStatus
    {
        public string m_base_units;
        public Int64? m_curr_reading;
        public string m_status_key;
        public string m_name;
        public string m_rate_units;
        public string m_sensor_type;
        public int? m_unit_modifier;
    }
}
