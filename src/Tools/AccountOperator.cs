/*
 * Keeps one shared in-memory list of saved login accounts, loaded once from the SQLite file
 * houseware.bin through SqlLiteOperator. getAO builds the single instance on its first call and
 * reads the account table into the list. After that, getDefaultAccount, getAccByUserName and
 * getLst only look at the list. addAccount writes to the database first and changes the list only
 * after the insert succeeds. Passwords are kept in the file as Base64 of DPAPI-protected UTF-8
 * bytes for the current Windows user, and in memory as plain text.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Security.Cryptography;
using System.Text;

namespace DorraBex.Tools {
    /// <summary>
    /// 用于操作本地保存的account信息
    /// 用户名,密码,记住密码,默认选项
    /// </summary>
    public class UserAccount {
        /// <summary>
        /// 用户名
        /// </summary>
        public string username { get; set; }
        /// <summary>
        /// 密码
        /// </summary>
        public string password { get; set; }
        /// <summary>
        /// 记住密码
        /// </summary>
        public bool isrem { get; set; }
        /// <summary>
        /// 默认选项
        /// </summary>
        public bool isdefault { get; set; }
        /// <summary>
        /// 转成字符串
        /// </summary>
        /// <returns></returns>
        public override string ToString() {
            return username;
        }

    }
    /// <summary>
    /// 操作houseware.bin用
    /// </summary>
    public class AccountOperator {
        /// <summary>
        /// Stays null until the first getAO call.
        /// </summary>
        private static AccountOperator _ao;
        /// <summary>
        /// getLst hands out this same list, so a caller's changes to it show up in every later
        /// lookup.
        /// </summary>
        private List<UserAccount> _list;
        /// <summary>
        /// 获取操作工具
        /// </summary>
        /// <returns></returns>
        public static AccountOperator getAO() {
            if (_ao == null) {
                _ao = new AccountOperator();
                // _ao is set before init runs, so if loading fails the list stays empty for the
                // life of the process and is never read again.
                _ao.init();
            }
            return _ao;
        }
        private AccountOperator() {
            _list = new List<UserAccount>();
        }
        private void init() {
            SqlLiteOperator slo = new SqlLiteOperator("houseware.bin" , "select * from account");
            slo.init();
            // If the file cannot be opened, nothing is loaded and the account list stays empty.
            if (!slo.statu) return;
            var result = slo.ExecuteWithResult();
            if (result != null) {
                //执行结果成功
                if (result.HasRows) {
                    //有一行
                    while (result.Read()) {
                        // Columns are read by position (0 username, 1 password, 2 rem, 3
                        // is_default), so this depends on the column order that select * returns.
                        var username = result.GetString(0);
                        var password = result.GetString(1);
                        //密码以当前用户的DPAPI加密保存，解不开的是旧文件里的明文
                        try {
                            password = Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(password) , null , DataProtectionScope.CurrentUser));
                        } catch (Exception) {
                        }
                        var rem = result.GetBoolean(2);
                        var def = result.GetBoolean(3);
                        UserAccount ua = new UserAccount();
                        ua.isdefault = def;
                        ua.isrem = rem;
                        ua.username = username;
                        ua.password = password;
                        _list.Add(ua);
                    }
                }
                // The reader is closed before the connection, in that order.
                result.Close();
                slo.close();
            } else {
                slo.close();
            }
        }
        /// <summary>
        /// 获取默认用户
        /// </summary>
        /// <returns></returns>
        public UserAccount getDefaultAccount() {
            // Returns the first account flagged as default, in load order, or null if none is
            // flagged.
            foreach (UserAccount ua in _list) {
                if (ua.isdefault)
                    return ua;
            }
            return null;
        }
        /// <summary>
        /// 通过username获取具体的account
        /// </summary>
        /// <param name="username"></param>
        /// <returns></returns>
        public UserAccount getAccByUserName(string username) {
            foreach (UserAccount ua in _list) {
                // The match is exact and case-sensitive; if a name appears twice, the first entry
                // wins.
                if (ua.username.Equals(username))
                    return ua;
            }
            return null;
        }
        /// <summary>
        /// Returns false and leaves the list unchanged if opening or writing the database fails;
        /// nothing here checks whether the username already exists.
        /// </summary>
        public bool addAccount(string username , string password , bool isrem , bool isdefault) {
            UserAccount ua = new UserAccount();
            ua.username = username;
            ua.password = password;
            ua.isrem = isrem;
            ua.isdefault = isdefault;
            //新的默认选项取代原来的
            if (isdefault) {
                SqlLiteOperator def = new SqlLiteOperator("houseware.bin" , "update account set is_default=0");
                def.init();
                // statu is tested first, so the update runs only on a connection that opened.
                bool cleared = def.statu && def.ExecuteWithoutResult();
                def.close();
                // If the old defaults cannot be cleared, the new account is not inserted at all.
                if (!cleared) return false;
                // Mirrors the cleared database flags in memory, so only the new account reports
                // isdefault.
                foreach (UserAccount other in _list) other.isdefault = false;
            }
            //保存文件
            SqlLiteOperator slo = new SqlLiteOperator("houseware.bin" , "insert into account(username,password,rem,is_default) values(@username,@password," + (isrem ? "1" : "0") + "," + (isdefault ? "1" : "0") + ")");
            slo.init();
            if (!slo.statu) return false;
            slo.addParameter("@username" , username ?? "");
            // A null password is stored as an empty, unprotected string; any other password is
            // DPAPI-protected and Base64-encoded, which init reverses when it loads.
            slo.addParameter("@password" , password == null ? "" : Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(password) , null , DataProtectionScope.CurrentUser)));
            bool result = slo.ExecuteWithoutResult();
            if (!result) {
                slo.close();
                return false;
            }
            slo.close();
            // The list entry keeps the plain-text password, not the protected form written to the
            // file.
            _list.Add(ua);
            return true;
        }
        public List<UserAccount> getLst() {
            return _list;
        }
    }
}
