// Stand-in for a panel (a device), used by tests and the example: the panel-user commands (read,
// add, edit and delete a user, read and set its card details, the configured users and their
// names). A user number the panel doesn't have is refused with DataOutOfRange, and so is adding
// one it has. User numbers are two bytes, big-endian; a passcode is four bytes of digits, two per
// byte, padded with 0xF.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ixdalin.StandIns
{
    public partial class PanelProtocol
    {
        partial void AddUserCommands()
        {
            _standardCommands[0x40] = data => ForUser(data, 0, RequestUser);
            _standardCommands[0x41] = AddUser;
            _standardCommands[0x42] = data => ForUser(data, 0, user => { State.Users.Remove(user); return new[] { Ack }; });
            _standardCommands[0x43] = data => ForUser(data, 0, user => WriteUser(user, data));
            // 60/61 01 number...: format 1, then the number and (61) the 13 info bytes.
            _standardCommands[0x60] = data => ForUser(data, 1, user => new[] { Data, data[1], data[2] }.Concat(user.Info).ToArray());
            _standardCommands[0x61] = data => ForUser(data, 1, user => { user.Info = data.Skip(3).Take(13).ToArray(); return new[] { Ack }; });
            // C8 01: a bitmap of the user numbers, user n at bit n.
            _extendedCommands[0xC8] = data => new[] { Data }.Concat(Bits(State.Users.Select(x => x.Number))).ToArray();
            _extendedCommands[0xC9] = UserNames;
        }

        private byte[] ForUser(byte[] data, int at, Func<PanelUser, byte[]> answer)
        {
            var user = State.Users.FirstOrDefault(x => x.Number == data[at] * 256 + data[at + 1]);
            return user == null ? NakBody(DataOutOfRange) : answer(user);
        }

        /// <summary>
        /// 40 number: number, group, passcode (4), name, 00, one level per area.
        /// </summary>
        private byte[] RequestUser(PanelUser user) =>
            new[] { Data, (byte)(user.Number / 256), (byte)(user.Number % 256), (byte)user.Group }
                .Concat(Convert.FromHexString(user.Passcode.PadRight(8, 'F')))
                .Concat(Encoding.UTF8.GetBytes(user.Name)).Concat(new byte[] { 0x00 })
                .Concat(Enumerable.Range(1, State.UserAuthorityAreas)
                    .Select(area => (byte)user.AreaAuthorityLevels.GetValueOrDefault(area, user.AuthorityLevel)))
                .ToArray();

        /// <summary>
        /// 41 number group passcode (4) name 00 levels...: a new user, laid out as for 43.
        /// </summary>
        private byte[] AddUser(byte[] data)
        {
            var number = data[0] * 256 + data[1];
            if (State.Users.Any(x => x.Number == number))
            {
                return NakBody(DataOutOfRange);
            }

            var user = new PanelUser { Number = number };
            State.Users.Add(user);
            return WriteUser(user, data);
        }

        /// <summary>
        /// number group passcode (4) name 00, then the level of area 1, 2, ...
        /// </summary>
        private byte[] WriteUser(PanelUser user, byte[] data)
        {
            var nameEnd = Array.IndexOf(data, (byte)0x00, 7);
            user.Group = data[2];
            user.Passcode = new string(Convert.ToHexString(data, 3, 4).TakeWhile(c => c != 'F').ToArray());
            user.Name = Encoding.UTF8.GetString(data, 7, nameEnd - 7);
            for (var area = 1; nameEnd + area < data.Length; area++)
            {
                user.AreaAuthorityLevels[area] = data[nameEnd + area];
            }

            return new[] { Ack };
        }

        /// <summary>
        /// C9 01 start (2): the users from that number on as a count (2), then per user its number
        /// (2) and its name ending in 00.
        /// </summary>
        private byte[] UserNames(byte[] data)
        {
            var users = State.Users.Where(x => x.Number >= data[1] * 256 + data[2]).OrderBy(x => x.Number).ToList();
            return new[] { Data, (byte)(users.Count / 256), (byte)(users.Count % 256) }
                .Concat(users.SelectMany(x => new[] { (byte)(x.Number / 256), (byte)(x.Number % 256) }
                    .Concat(Encoding.UTF8.GetBytes(x.Name)).Concat(new byte[] { 0x00 })))
                .ToArray();
        }
    }
}
