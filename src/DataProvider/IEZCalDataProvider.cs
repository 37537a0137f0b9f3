/*
 * Declares the persistence operations the controllers depend on: user registration, login, listing
 * and deletion, plus storing Meshcal entries and looking them up by MeshcalId.
 */
using TalneLin.Models;
using System;
using System.Collections.Generic;

namespace TalneLin.APIs.DataProvider
{
    public interface IEZCalDataProvider
    {
        public User Register(UserRequest user);

        public User Login(UserRequest user);

        public List<UserData> GetUserList(string email);

        bool EmailExist(string email);

        bool DeleteUser(Guid id);

        MeshcalManagement AddMeshcalManagement(MeshcalManagement meshcalManagement);

        string GetSubjectTitleById (Guid id);

        MeshcalManagement GetMeshcalManagement(Guid id);
    }
}
