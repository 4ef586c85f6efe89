using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace LANNEVEL.BrariZo.Upgrade.Converters
{
    public class XsltHelper
    {
        private string _strV4Path;
        private string _strV5Path;
        private MainForm.OnLog _oLogger;

        public XsltHelper(string v4Path, string v5Path, MainForm.OnLog logger)
        {
            _strV4Path = Path.GetFullPath(v4Path);
            _strV5Path = Path.GetFullPath(v5Path);

            _oLogger = logger;
        }
        
        /// <summary>
        /// This returns an empty string so it can be called where a string result is expected,
        /// while only writing to the logger.
        /// </summary>
        public string Log(string message)
        {
            _oLogger(message);
            return "";
        }

        public string GetFullAssemblyName(string partialName)
        {
            try
            {
                // A load failure falls through to the catch. If the call returns null, the
                // property access throws and the same fallback applies.
                Assembly assembly = Assembly.LoadWithPartialName(partialName);
                return assembly.FullName;
            }
            catch
            {
                Log("Warning: Could not resolve assembly name '" + partialName + "'"); 
            }

            // The unresolved partial name is returned unchanged so the conversion can continue.
            return partialName;
        }

        public string ConvertFileName(string filename, bool copy)
        {
            filename = Path.GetFullPath(filename);
            
            // This is a prefix test after normalisation that needs a separator after the V4 path.
            // For example, with a V4 path of C:\Old, C:\Old\a.xml becomes the V5 path plus \a.xml.
            if (filename == _strV4Path || filename.StartsWith(_strV4Path.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar))
            {
                // Change the filename.
                string converted = _strV5Path + filename.Substring(_strV4Path.Length);

                // Copy the file over, if it's there.
                if(copy && File.Exists(filename))
                {
                    // An existing file at the destination is kept and reported, and the settings
                    // still point at the converted path.
                    if(File.Exists(converted))
                    {
                        _oLogger("Settings reference file '" + filename + "'. A new version exists at '" + converted +"', which will not be overwritten.");
                    }
                    else
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(converted));
                        File.Copy(filename, converted, true);
                        _oLogger("Settings reference file '" + filename + "'. This has been copied to '" + converted + "', and your settings have been updated appropriately.");
                    }
                }

                return converted;
            }

            return filename;
        }

        public void ConvertAccessControl(string filename)
        {
            XmlDocument document = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched while loading.
            document.XmlResolver = null;
            document.Load(filename);

            // Fix up the root node.
            // Is this a V4 settings file?
            if (document.SelectSingleNode("*").Name == "AccessControlSettings")
            {
                // Yep, it needs some stuff.
                XmlElement root = document.CreateElement("GlobalSetting");
                root.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                root.SetAttribute("xmlns:xsd", "http://www.w3.org/2001/XMLSchema");

                // GeneralSettings children are moved under the new GlobalSetting root. This has to
                // happen before the old root is removed, because that would discard them.
                foreach (XmlElement child in document.SelectNodes("AccessControlSettings/GeneralSettings/*").Cast<XmlElement>().ToList())
                {
                    child.ParentNode.RemoveChild(child);
                    root.AppendChild(child);
                }


                XmlElement old = (XmlElement)document.SelectSingleNode("AccessControlSettings");
                old.ParentNode.RemoveChild(old);

                // The old root must be removed first, because a document may hold only one element
                // root.
                document.AppendChild(root);

                // Convert freaking filenames for the V5 plugin system.
                foreach (XmlElement e in document.SelectNodes("GlobalSetting/Plugins/PluginConfiguration//FileName"))
                {
                    // Plugin file paths are rewritten and their files copied into the V5 folder.
                    e.InnerText = ConvertFileName(e.InnerText, true);
                }
            }

            // Here's the problem.
            // In V5, the root group Everyone is inserted automatically, so that everyone is guaranteed to have the 
            // "Everyone" principal as a member.
            // 
            // The V4 default configuration has a Remote Administration permission mapped to a group called 
            // "Administrators".
            // 
            // So, the members of the Remote Administration permission are added to an Administrators group,
            // which is created first if it doesn't exist.

    // Start by creating the Administrators group, if it doesn't exist.
    XmlElement groups = (XmlElement)document.SelectSingleNode("*/Groups");
    XmlElement administrators = (XmlElement)groups.SelectSingleNode("DefaultGroup[Name='Administrators']");
    if (administrators == null)
    {
        administrators = document.CreateElement("DefaultGroup");
        groups.AppendChild(administrators);

        XmlElement admName = document.CreateElement("Name");
        admName.InnerText = "Administrators";
        administrators.AppendChild(admName);

        XmlElement admID = document.CreateElement("ID");
        admID.InnerText = Guid.NewGuid().ToString();
        administrators.AppendChild(admID);

        XmlElement admMemberOf = document.CreateElement("MemberOf");
        administrators.AppendChild(admMemberOf);

        XmlElement admDefault = document.CreateElement("Default");
        admDefault.InnerText = "false";
        administrators.AppendChild(admDefault);
    }

    // Build up a couple of indexes, that will be useful.
    Dictionary<string, XmlElement> allPrincipals = new Dictionary<string, XmlElement>();
    Dictionary<string, XmlElement> allGroups = new Dictionary<string, XmlElement>();
    foreach (XmlElement principal in document.SelectNodes("*/Principals/*"))
    {
        // Add throws on a duplicate ID, so a file that repeats a principal ID stops the whole
        // conversion before anything is saved.
        allPrincipals.Add(
            principal.SelectSingleNode("ID").InnerText, 
            principal
        );
    }

    // Both indexes are built after the Administrators group may have been created, so its ID is
    // included in allGroups.
    foreach (XmlElement group in document.SelectNodes("*/Groups/*"))
    {
        allGroups.Add(group.SelectSingleNode("ID").InnerText, group);
    }

    // Now, find the Remote Administration permission, and move any users in it to the Administrators group.
    string adminGroupID = administrators.SelectSingleNode("ID").InnerText;
    // Only permissions with a descendant string equal to "Remote Administration" match. Their
    // member IDs are looked up first as principals, then as groups; IDs found in neither index are
    // skipped.
    foreach(XmlElement ra in document.SelectNodes("*/Permissions/DefaultPermission[.//string = 'Remote Administration']"))
    {
        foreach(XmlElement memberNode in ra.SelectNodes("MemberIDs/guid"))
        {
            // Add the ID to the admins group.
            string id = memberNode.InnerText;
            // The Administrators group itself is skipped so it never becomes a member of itself.
            if(id != adminGroupID)
            {
                XmlElement memberPrincipal;
                if(!allPrincipals.TryGetValue(id, out memberPrincipal))
                {
                    allGroups.TryGetValue(id, out memberPrincipal);
                }
                if(memberPrincipal != null)
                {
                    // This assumes every matched principal or group already has a MemberOf child.
                    // A missing one makes this throw.
                    XmlElement memberOf = (XmlElement)memberPrincipal.SelectSingleNode("MemberOf");
                    XmlElement newMemberOf = document.CreateElement("guid");
                    newMemberOf.InnerText = adminGroupID;
                    memberOf.AppendChild(newMemberOf);
                }
            }
        }
    }

    // Now, one last pass, where we delete the user members from the permissions, and merge in roles correctly.
    foreach (XmlElement permission1 in document.SelectNodes("*/Permissions/DefaultPermission"))
    {
        List<XmlElement> users = new List<XmlElement>();
        List<XmlElement> groupsToAdd = new List<XmlElement>();
                
        foreach (XmlElement memberID in permission1.SelectNodes("MemberIDs/guid"))
        {
            string id = memberID.InnerText;
            if (allPrincipals.ContainsKey(id))
            {
                users.Add(memberID);
            }
            else if (allGroups.ContainsKey(id))
            {
                groupsToAdd.Add(memberID);
            }
        }

        // Every DefaultPermission gets a Roles element, even one with no members, in which case it
        // is left empty.
        XmlElement roles = document.CreateElement("Roles");
        permission1.AppendChild(roles);

        // Convert all the user ID objects into groups.
        if(users.Count > 0)
        {
            // A new group is created for each permission that has direct user members and is named
            // after that permission. Two permissions with the same name therefore produce two
            // groups with the same Name but different IDs.
            string guid = Guid.NewGuid().ToString();
            string roleName = permission1.SelectSingleNode("Name").InnerText;

            XmlElement newGroup = document.CreateElement("DefaultGroup");
            
            XmlElement name = document.CreateElement("Name");
            name.InnerText = roleName;
            newGroup.AppendChild(name);

            XmlElement id = document.CreateElement("ID");
            id.InnerText = guid;
            newGroup.AppendChild(id);

            // The new group is not added to allGroups, so later permissions in this loop never
            // resolve it.
            document.SelectSingleNode("*/Groups").AppendChild(newGroup);

            XmlElement role = document.CreateElement("string");
            role.InnerText = roleName;
            roles.AppendChild(role);

            foreach (XmlElement user in users)
            {
                XmlElement idRef = document.CreateElement("guid");
                idRef.InnerText = guid;

                string userID = user.InnerText;
                // Every entry in users was checked against allPrincipals above, so this indexer
                // lookup cannot miss.
                XmlElement principal = allPrincipals[userID];
                principal.SelectSingleNode("MemberOf").AppendChild(idRef);

                // The member guid is removed from the permission only after the principal points
                // at the new group, so the user keeps the access through that group.
                user.ParentNode.RemoveChild(user);
            }
        }

        // Take the group names and move it to the roles.
        foreach(XmlElement group in groupsToAdd)
        {
            // Every entry in groupsToAdd was checked against allGroups, so this lookup cannot
            // miss.
            string groupID = group.InnerText;
            XmlElement groupElement = allGroups[groupID];
            string groupName = groupElement.SelectSingleNode("Name").InnerText;

            XmlElement role = document.CreateElement("string");
            role.InnerText = groupName;
            roles.AppendChild(role);
        }
    }

    // Last, save the document.
    document.Save(filename);
        }

    }
}
