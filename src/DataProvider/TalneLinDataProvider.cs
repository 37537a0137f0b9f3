/*
 * Implements IEZCalDataProvider over TalneLinDbContext and saves synchronously after each change.
 * A password is kept as an HMAC-SHA512 value whose random key is stored as the salt, and Login
 * recomputes that value with the stored key to compare. Users are never removed: DeleteUser clears
 * Enable, and Login and GetUserList skip disabled rows. The Meshcal lookups by id only consider
 * the entry whose Type is "server".
 */
using TalneLin.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace TalneLin.APIs.DataProvider
{
    public class TalneLinDataProvider : IEZCalDataProvider
    {
        private readonly TalneLinDbContext _dbContext;
        public TalneLinDataProvider(TalneLinDbContext dbContext)
        {
            _dbContext = dbContext; 
        }

        public User Register(UserRequest user)
        {
            if (string.IsNullOrEmpty(user.Password))
            {
                // A random password that nobody knows, not one written in the code.
                user.Password = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
            }
            byte[] passwordHash, passwordSalt;
            // 1. Hash password
            CreatePasswordHash(user.Password, out passwordHash, out passwordSalt);

            // 2. Convert from UserRequest -> User
            var userData = new User
            {
                UserId = Guid.NewGuid(),
                UserName = user.UserName,
                Email = user.Email,
                PasswordHash = passwordHash,
                PasswordSalt = passwordSalt,
                CreateOn = DateTime.UtcNow,                
                ModifiedOn = DateTime.UtcNow,
                Enable = true
            };
                 
            // 3. Add to User Database -> Save
            _dbContext.User.Add(userData);
            // The row is saved immediately, so the returned User already exists in the database.
            _dbContext.SaveChanges();
           
            // 4. Return user
            return userData;
        }

        /// <summary>
        /// A new HMACSHA512 instance creates a random key, which becomes the salt. The 64-byte MAC
        /// of the UTF-8 password under that key becomes the hash.
        /// </summary>
        private void CreatePasswordHash(string password, out byte[] passwordHash, out byte[] passwordSalt)
        {
            using (var hmac = new HMACSHA512())
            {
                passwordSalt = hmac.Key;
                passwordHash = hmac.ComputeHash(Encoding.UTF8.GetBytes(password));
            }
        }

        public bool EmailExist(string email)
        {          
            // The filter ignores Enable, so a disabled user's email still counts as taken and
            // cannot be registered again.
            var user = _dbContext.User
                .Where(x => x.Email == email )
                .FirstOrDefault();
            if (user == null)
            {  
                return false;
            }
            return true; 
        }

        public User Login(UserRequest usr)
        {

            // 1. Get the enabled user by email, in any case
            var user = _dbContext.User.FirstOrDefault(x => x.Email.ToLower() == usr.Email.ToLower() && x.Enable == true);
            if (user == null)
            {               
                return null;
            }

            // 2. Check password hash
            if (!VerifyPasswordHash(usr.Password, user.PasswordHash, user.PasswordSalt))
            {               
                return null;
            }

            return user;
        }

        private bool VerifyPasswordHash(string password, byte[] passwordHash, byte[] passwordSalt)
        {
            // Reusing the stored salt as the HMAC key makes the same password reproduce the stored
            // hash. The loop returns false at the first byte that differs.
            using (var hmac = new HMACSHA512(passwordSalt))
            {
                var computedHash = hmac.ComputeHash(Encoding.UTF8.GetBytes(password));
                   
                for (int i = 0; i < computedHash.Length; i++)
                {
                    if (computedHash[i] != passwordHash[i])
                    {
                        return false;
                    }
                }
                return true;
            }    
        }

        public List<UserData> GetUserList(string email)
        {
            // The caller must exist in some state for a list to be returned. The caller's own row
            // is excluded by email, and only id, name, email and creation time are copied out,
            // never the hash or salt.
            var user = _dbContext.User.FirstOrDefault(x => x.Email == email);
            if (user != null)
            {
                var users = _dbContext.User.Where(x => x.Email != email && x.Enable == true).Select( x => new UserData { UserId = x.UserId, UserName = x.UserName, Email = x.Email , CreateOn = x.CreateOn} ).ToList();
                return users;
            }
            return null;
        }

        public bool DeleteUser(Guid id)
        { 
            var user = _dbContext.User.Where(x => x.UserId == id).FirstOrDefault();
            if (user != null)
            {
                // Only Enable changes; the row stays, so its email remains reserved through
                // EmailExist.
                user.Enable = false;
                _dbContext.Update(user);
                _dbContext.SaveChanges();
                return true;
            }
            return false;
        }

        public MeshcalManagement AddMeshcalManagement(MeshcalManagement meshcalManagement)
        {
            // A null argument is returned as null without touching the database. Otherwise the
            // entity is saved and the same instance is returned.
            if (meshcalManagement != null)
            {
                _dbContext.Add(meshcalManagement);
                _dbContext.SaveChanges();
            }
            return meshcalManagement;
        }

        public string GetSubjectTitleById(Guid id)
        {
            // Only the "server" entry carries the title; "client" rows with the same MeshcalId are
            // ignored. An empty string means no server entry was found.
            var meshcalManagement = _dbContext.MeshcalManagement.Where(x => x.MeshcalId == id && x.Type == "server").FirstOrDefault();
            if (meshcalManagement != null)
            {
                return meshcalManagement.SubjectTitle;
            }
            return string.Empty;
        }

        public MeshcalManagement GetMeshcalManagement(Guid id)
        {
            // Uses the same filter as GetSubjectTitleById but returns the whole entity, or null
            // when none matches.
            var meshcalManagement = _dbContext.MeshcalManagement.Where(x => x.MeshcalId == id && x.Type == "server").FirstOrDefault();
            return meshcalManagement;
        }
    }
}
