/*
 * Plain user record holding a numeric id, which appears in save file names, and the list of
 * characters.
 */
using System.Collections.Generic;
using BelroRel.XML;

public class User
{
    public long id;
    public List<Character> chars;
}
