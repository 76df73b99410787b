/*
 * Holds request parameters and checks them. Each IsValid_ method tests a single field, and IsValid
 * combines the replay, graphic, game id, round and channel checks.
 */
using UnityEngine;


    public class CustomIntentData
    {
        /// <summary>
        /// 1 means replay and 0 means realtime, per IsReplay and IsRealtime; any other value fails
        /// IsValid.
        /// </summary>
        public int replay_type;
        public int graphic_type;
        public int custom_graphic_type;

        public string game_id;
        public int round;
        public int custom_round;
        public string ch_code;
        public string custom_jo = string.Empty;

        internal bool IsValid()
        {
            // A null ch_code fails, because it equals neither string.Empty nor any of the listed
            // codes.
            return (replay_type == 1 || replay_type == 0) &&
                (graphic_type == 1 || graphic_type == 0) &&
                ((!string.IsNullOrEmpty(game_id) && round != 0 && round >= -1)) &&
                (ch_code == string.Empty ||
                ch_code == "051" ||
                ch_code == "052" ||
                ch_code == "053");
        }
        internal bool IsValid_ChCode()
        {
            return (ch_code == string.Empty ||
            ch_code == "051" ||
            ch_code == "052" ||
            ch_code == "053");
        }

        internal bool IsValid_ReplayType()
        {
            return replay_type == 1 || replay_type == 0;
        }

        internal bool IsValid_GraphicType()
        {
            return graphic_type == 1 || graphic_type == 0;
        }

        internal bool IsValid_ChannelID()
        {
            return (ch_code == string.Empty ||
            ch_code == "051" ||
            ch_code == "052" ||
            ch_code == "053");
        }

        internal bool IsValid_GameID()
        {
            return (!string.IsNullOrEmpty(game_id));
        }

        /// <summary>
        /// Accepts -1 and any positive round; 0 and values below -1 fail.
        /// </summary>
        internal bool IsValid_Round()
        {
            return (round != 0 && round >= -1);
        }

        internal bool IsReplay()
        {
            return replay_type == 1;
        }

        internal bool IsRealtime()
        {
            return replay_type == 0;
        }

        /// <summary>
        /// This reads graphic_type, while Is3D reads custom_graphic_type; 0 means 3D in both.
        /// </summary>
        internal bool Is3D_Request()
        {
            return graphic_type == 0;
        }

        internal bool Is3D()
        {
            return custom_graphic_type == 0;
        }

        
    }
