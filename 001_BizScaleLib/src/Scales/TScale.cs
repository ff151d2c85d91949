/*
 * Talks to a serial scale. Initialize opens com1 and hooks a receive handler that feeds every byte
 * into a frame parser. Commands block until that parser signals a reply or a timeout passes, and
 * the getter only reads the values the parser stored. Weight frames update _weight, _state and
 * sometimes _tare without signalling anyone, while zero and tare replies must pass a CRC, then set
 * the response bytes and release the AutoResetEvent. The handler runs on a SerialPort worker
 * thread, so these fields are written there and read by callers.
 */
using System;    
using System.Collections.Concurrent;    
using System.Collections.Generic;    
using System.Text; 
using System.Linq;
using System.IO.Ports;     
using System.Text.RegularExpressions;    
using System.Threading;    

namespace BizScaleLib.Scales    
{    
      internal class TScale : Scale    
    {    
        /// <summary>
        /// Fixed frames written as is by Zero, Tare and GetTare; nothing is built or checksummed at
        /// run time.
        /// </summary>
        readonly byte[] ZERO_CMD = { 0xA8, 0xFF, 0x80, 0x03, 0x01, 0x00, 0x01, 0x9C };    
        readonly byte[] TARE_CMD = { 0xA8, 0xFF, 0x80, 0x04, 0x01, 0x00, 0x84, 0x0C };    
        readonly byte[] GET_TARE_CMD = { 0xA8, 0xFF, 0x80, 0x04, 0x01, 0x03, 0xB4, 0x6F };    
    
        decimal _tare = 0.00M;    
    
        /// <summary>
        /// SendCommand resets and waits on this; ProcessResponse sets it once a reply passes its
        /// CRC.
        /// </summary>
        EventWaitHandle _waitHandle = new AutoResetEvent(false);        
    
        public TScale()    
        {    
        }    
    
        public static List<string> GetAllScales()    
        {    
            List<string> scales = new List<string>();    
            scales.Add("Scale1");    
            return scales;    
        }    
        /// <summary>
        /// Ignores scaleNo and lazily creates one shared instance.
        /// </summary>
        public static TScale GetScale(int scaleNo)    
        {    
            if (_scale1 == null)    
            {    
                _scale1 = new TScale();    
            }    
            return _scale1;    
        }    
    
        /// <summary>
        /// Sends nothing and reports NO_ERROR even before any weight frame, in which case state and
        /// weight are still 0.
        /// </summary>
        public override int GetStateWeightTare(out int state, out double weight, out decimal tare)    
        {    
            state = _state;    
            weight = _weight;    
            tare = _tare;    
            return _resultCode = (int)SCALE_ERROR.NO_ERROR;    
        }    
    
        /// <summary>
        /// Zero and Tare return 0 for an accepted reply, or NO_ANSWER (0xFF) when the port is
        /// closed or no reply came within ANSWER_TIMEOUT. Otherwise they return the scale's error
        /// byte plus one.
        /// </summary>
        public override int Zero()    
        {    
            SendCommand(ZERO_CMD);    
            return _zeroRespones;    
        }    
    
        public override int Tare()    
        {    
            SendCommand(TARE_CMD);    
            return _tareRespoines;    
        }    
    
        /// <summary>
        /// tare changes only on a successful reply, so after a timeout it still holds the previous
        /// value.
        /// </summary>
        public override int GetTare(out decimal tare)    
        {    
            SendCommand(GET_TARE_CMD);    
            tare = _tare;    
            return _tareRespoines;    
        }    
    
        /// <summary>
        /// Both responses are set to NO_ANSWER first so that a missing reply shows. The event is
        /// reset before writing so an old signal cannot end the wait early, and WaitOne gives up
        /// after 3000 ms.
        /// </summary>
        private void SendCommand(object cmd)    
        {    
            byte[] cmdBytes = cmd as byte[];    
            _zeroRespones = _tareRespoines = NO_ANSWER;
            if (_scalePort != null && _scalePort.IsOpen)    
            {    
                _waitHandle.Reset();
                _scalePort.Write(cmdBytes, 0, cmdBytes.Length);    
                _waitHandle.WaitOne(ANSWER_TIMEOUT);    
            }    
        }    
    
        /// <summary>
        /// Builds the port only once (com1, 9600 baud, 8N1) and opens it if closed; Close nulls it,
        /// so a later call builds and hooks a new one.
        /// </summary>
        public override int Initialize()    
        {    
            if (_scalePort == null)    
            {    
                _scalePort = new SerialPort("com1", 9600, Parity.None, 8, StopBits.One);    
                _scalePort.ReceivedBytesThreshold = RECV_BUFFER_SIZE; // 120    
                _scalePort.DataReceived += new SerialDataReceivedEventHandler(_scalePort_DataReceived);    
            }    
            if (!_scalePort.IsOpen)    
                _scalePort.Open();    
            return _resultCode = (int)SCALE_ERROR.NO_ERROR;    
        }    
    
        /// <summary>
        /// Trims the buffer to the bytes actually read; the parser keeps its state between calls,
        /// so a frame may span several reads.
        /// </summary>
        void _scalePort_DataReceived(object sender, SerialDataReceivedEventArgs e)    
        {    
            byte[] rawData = new byte[RECV_BUFFER_SIZE];    
            int readCount = _scalePort.Read(rawData, 0, RECV_BUFFER_SIZE);    
            Array.Resize(ref rawData, readCount);    
            ProcessScalePortData(rawData);    
        }    
    
        enum DataSegment { HEADER, BITMASK, TYPE, LENGTH, VALUE, CHECK_SUM };   
        enum DataType { WT = 2, ZERO = 3, TARE = 4 };  
    
        /// <summary>
        /// A frame holds two header bytes, a bitmask, a type and a length byte (REC_DESC_PART_LEN),
        /// then the value bytes and, except for weight frames, a two-byte CRC.
        /// </summary>
        const int RECV_BUFFER_SIZE = 120;    
        const ushort HEAD = 0xA8FE;    
        const byte REC_DESC_PART_LEN = 5;    
        const byte CRC_PART_LEN = 2;    
        const byte EROR_FLAG = 0xC0;
        const byte NO_ANSWER = 0xFF;
        const int ANSWER_TIMEOUT = 3000; // ms
        
        const string UNDER_FLOW_FLAG = "UL"; 
        const string OVER_FLOW_FLAG = "OL"; 
        const string STABLE = "ST";
        const string UNSTABLE = "US";
        const string GROSS_FLAG = "GS";
    
        /// <summary>
        /// Bytes of the frame being built; static, so every instance shares it, and it is trimmed
        /// only when a header is found.
        /// </summary>
        static List<byte> _record = new List<byte>();
        DataSegment _curSegment = DataSegment.HEADER;
    
        ushort _head;
        byte _bitmask;
        byte _type;
        byte _dataLength;
        /// <summary>
        /// 0 means success, NO_ANSWER means no reply yet, and other values are the error byte plus
        /// one.
        /// </summary>
        public byte _zeroRespones = 0;
        public byte _tareRespoines = 0;
    
        /// <summary>
        /// Works one byte at a time. In HEADER the last two bytes are shifted into _head; on a
        /// match, everything before them is dropped, so the header sits at index 0. BITMASK, TYPE
        /// and LENGTH take one byte each, and a zero length skips straight to CHECK_SUM.
        /// </summary>
        void ProcessScalePortData(byte[] recData)
        {    
            foreach (byte i in recData)
            {    
                _record.Add(i);    
                switch (_curSegment)    
                {    
                    case DataSegment.HEADER:    
                        _head = (ushort)((_head << 8) + i);    
                        if (HEAD == _head)    
                        {    
                            _record.RemoveRange(0, _record.Count - 2);    
                            _curSegment = DataSegment.BITMASK;    
                        }    
                        break;    
                    case DataSegment.BITMASK:    
                        this._bitmask = i;    
                        this._curSegment = DataSegment.TYPE;    
                        break;    
                    case DataSegment.TYPE:    
                        _type = i;    
                        _curSegment = DataSegment.LENGTH;    
                        break;    
                    case DataSegment.LENGTH:    
                        _dataLength = i;    
                        _curSegment = (_dataLength != 0) ? DataSegment.VALUE : DataSegment.CHECK_SUM;    
                        break;    
                    case DataSegment.VALUE:    
                        // The value is complete once the record holds the 5-byte prefix plus
                        // _dataLength bytes, e.g. 25 bytes for length 20. Weight frames are parsed
                        // here and return to HEADER without a checksum.
                        if (_record.Count - REC_DESC_PART_LEN == _dataLength)    
                        {    
                            if ((int)DataType.WT == _type)    
                            {    
                                ParseWeightData(_record);    
                            }    
                            _curSegment = (_type == (int)DataType.WT) ? DataSegment.HEADER : DataSegment.CHECK_SUM;    
                        }    
                        break;    
                    case DataSegment.CHECK_SUM:    
                        // The two CRC bytes are read big-endian and compared with the CRC of all
                        // earlier bytes, header included. On a mismatch the frame is dropped and a
                        // waiting SendCommand is not released.
                        if (_record.Count - REC_DESC_PART_LEN - CRC_PART_LEN == _dataLength)    
                        {    
                            ushort crcValue = (ushort)(_record[_record.Count - CRC_PART_LEN] << 8 | _record[_record.Count - 1]);    
                            byte[] msg = _record.ToArray();    
                            if (crcValue == CalculateCRC(msg, (ushort)(_record.Count - CRC_PART_LEN)))    
                            {    
                                ProcessResponse(_record, _type);  
                            }    
                            _curSegment = DataSegment.HEADER;    
                        }    
                        break;    
                }    
            }    
        }    
    
        /// <summary>
        /// Decodes the value bytes with the system default encoding. The weight is taken only when
        /// the status is neither underflow nor overflow and the text is longer than 12 characters.
        /// It is the six characters after the first ':' (or from the start if there is none) with
        /// non-digits removed, so ' 1.250' becomes 1250; otherwise the old weight stays.
        /// </summary>
        private void ParseWeightData(List<byte> record)    
        {    
            byte[] data = new byte[record.Count - REC_DESC_PART_LEN];  
            record.CopyTo(REC_DESC_PART_LEN, data, 0, data.Length);  
            string wtString = Encoding.Default.GetString(data);  
            _resultCode = ParseStatus(wtString);
    
            int startSet = wtString.IndexOf(':') + 1;  
            _weight = ((int)SCALE_ERROR.UNDER_FLOW != _resultCode && (int)SCALE_ERROR.OVER_FLOW != _resultCode && wtString.Length > 12)  
                ? Double.Parse(Regex.Replace(wtString.Substring(startSet, 6), @"[^\d]*", "")) : _weight;  
            // A GS marker clears the tare, and a weight of exactly 0 turns the result into
            // ZERO_WEIGHT. _state then becomes 3 for zero weight, 4 for unstable, UNDERLOAD,
            // OVERLOAD or else 0.
            _tare = (wtString.IndexOf(GROSS_FLAG) >= 0) ? 0.0M : _tare;  
            _resultCode = (_weight == 0) ? (int)SCALE_ERROR.ZERO_WEIGHT : _resultCode; 
            _state = ((int)SCALE_ERROR.ZERO_WEIGHT == _resultCode) ? 3 : ((int)SCALE_ERROR.UNSTABLE == _resultCode) ? 4
                : ((int)SCALE_ERROR.UNDER_FLOW == _resultCode) ? UNDERLOAD : ((int)SCALE_ERROR.OVER_FLOW == _resultCode) ? OVERLOAD : 0;
            
        }    
    
        /// <summary>
        /// UL and OL count only after position 0, while ST and US count anywhere. The checks run in
        /// that order, so underflow wins over stable, and with no marker the result is 1.
        /// </summary>
        private int ParseStatus(string wtInfo)    
        {    
            int rtn = 1;    
            if (wtInfo.IndexOf(UNDER_FLOW_FLAG) > 0)    
                rtn = (int)SCALE_ERROR.UNDER_FLOW;    
            else if (wtInfo.IndexOf(OVER_FLOW_FLAG) > 0)    
                rtn = (int)SCALE_ERROR.OVER_FLOW;    
            else if(wtInfo.IndexOf(STABLE) >= 0)    
                rtn = (int)SCALE_ERROR.STABLE;    
            else if (wtInfo.IndexOf(UNSTABLE) >= 0)    
                rtn = (int)SCALE_ERROR.UNSTABLE;    
            return rtn;    
        }    
    
        /// <summary>
        /// Bitwise CRC-16 over the first len bytes, using polynomial 0x1021 and initial value 0,
        /// with each byte taken most significant bit first.
        /// </summary>
        static ushort CalculateCRC(byte[] msg, ushort len)    
        {    
            ushort crc = 0;    
            for (ushort i = 0; i < len; i++)    
            {    
                ushort c = (ushort)(msg[i] << 8);    
                for (ushort j = 0; j < 8; j++)    
                {    
                    crc = ((ushort)(crc ^ c) & 0x8000) > 0 ? crc = (ushort)((crc << 1) ^ 0x1021) : crc = (ushort)(crc << 1);    
                    c <<= 1;    
                }    
            }    
            return crc;    
        }    
    
        /// <summary>
        /// dataList[4] is the length byte and dataList[2] the bitmask byte, used as an error
        /// marker. When it equals EROR_FLAG and one value byte follows, the response is that byte
        /// plus one, so error 0 reads as 1 rather than success.
        /// </summary>
        private void ProcessResponse(List<byte> dataList, byte type)
        {
            byte byteLen = dataList[4];
            byte errCode = dataList[2];
            byte[] data = new byte[byteLen];
            dataList.CopyTo(REC_DESC_PART_LEN, data, 0, data.Length);

            // zero calibration
            if ((int)DataType.ZERO == type)
            {
                _zeroRespones = (1 == byteLen && EROR_FLAG == errCode) ? (byte)(data[0] + 1) : (byte)0;
            }
            // get tare
            else if ((int)DataType.TARE == type)
            {
                _tareRespoines = (1 == byteLen && EROR_FLAG == errCode) ? (byte)(data[0] + 1) : (byte)0;
                // On success the first seven characters of the value become the tare; a shorter
                // value makes Substring throw.
                if (_tareRespoines == 0)
                {
                    string tareString = Encoding.Default.GetString(data);
                    _tare = Decimal.Parse(tareString.Substring(0, 7));
                }
            }

            // Signals after every CRC-checked reply, whatever its type.
            _waitHandle.Set();
        }    
    
        /// <summary>
        /// Nulls the port so Initialize recreates it; if the port is missing or closed, nothing
        /// happens, and NO_ERROR is returned either way.
        /// </summary>
        public override int Close()    
        {    
            if (_scalePort != null && _scalePort.IsOpen)    
            {    
                _scalePort.Close();    
                _scalePort = null;    
            }    
            return _resultCode = (int)SCALE_ERROR.NO_ERROR;    
        }    
    
        private static TScale _scale1;    
        private SerialPort _scalePort;    
        private int _state;    
        private double _weight;    
    }    
}  
