<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes"/>
  <!-- Feuilles de combat et dispatch : combats dans l'ordre du programme -->
  <xsl:key name="judoka" match="judokas/judoka" use="@ID"/>
  <xsl:template match="/export">
    <table border="1" width="100%">
      <tr><th>Tapis</th><th>N°</th><th>Judoka 1</th><th>Judoka 2</th><th>Vainqueur</th></tr>
      <xsl:for-each select="combats/combat">
        <tr>
          <td><xsl:value-of select="@tapis"/></td>
          <td><xsl:value-of select="@numero"/></td>
          <xsl:for-each select="score">
            <td><xsl:value-of select="key('judoka', @judoka)/@nom"/><xsl:text> </xsl:text><xsl:value-of select="key('judoka', @judoka)/@prenom"/> (<xsl:value-of select="key('judoka', @judoka)/@clubNomCourt"/>)</td>
          </xsl:for-each>
          <td><xsl:value-of select="key('judoka', @vainqueur)/@nom"/></td>
        </tr>
      </xsl:for-each>
    </table>
  </xsl:template>
</xsl:stylesheet>
